/*
 * Starts the whole program through ProgramRunner.Run and checks its window, while the register
 * dialog test builds the dialog on its own. Each Run is a start of its own, so a test with two
 * Runs checks what one start leaves for the next in the saved settings. The "Program" collection
 * keeps these tests from running in parallel with the other classes that change the same static
 * state, such as CSettings and Discovery.Zones.
 */
using System;
using System.Linq;
using System.Reflection;
using SonoSaver.Base;
using Eto.Forms;
using SonoSaver.eto;
using Xunit;
using SWF = System.Windows.Forms;

namespace SonoSaver.Tests
{
    /// <summary>
    /// The program as a user starts it: its window, its settings and the register dialog.
    /// </summary>
    [Collection("Program")]
    public class ProgramTests
    {
        [Fact]
        public void StartsInEnglishAndGerman()
        {
            ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
            {
                Assert.StartsWith("SonoSaver", ProgramRunner.OnUi(form, () => form.Text));
                ProgramRunner.WaitForText(form, "Backup");
                // the start-up scan ran against the saved zone and found nothing there
                ProgramRunner.WaitForText(form, "No Sonos zones could be found in your network.");
                ProgramRunner.WaitForText(form, "Scan network for Sonos");
            });

            // The switch is in upper case here, and German texts are still expected.
            ProgramRunner.Run(new[] { "/DE" }, (form, formMain) =>
            {
                ProgramRunner.WaitForText(form, "Sicherung");
                ProgramRunner.WaitForText(form, "Scanne Netzwerk nach Sonos");
            });
        }

        [Fact]
        public void SettingsSurviveCloseAndNewStart()
        {
            var size = new System.Drawing.Size(900, 640);
            // Stays null unless the first start reaches the toggle, and null never equals a
            // Checked value read later.
            bool? overwriteChecked = null;
            ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
            {
                ProgramRunner.WaitForText(form, "Scan network for Sonos");
                var overwrite = ProgramRunner.GetField<CheckBox>(formMain, "ctrlCheckExportOverwrite");
                // Both changes run in one OnUi call. The assignment returns the new state, so if
                // false becomes true, true is what the second start must show.
                overwriteChecked = ProgramRunner.OnUi(form, () =>
                {
                    form.ClientSize = size;
                    return overwrite.Checked = !overwrite.Checked;
                });
            });

            ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
            {
                ProgramRunner.WaitForText(form, "Scan network for Sonos");
                var overwrite = ProgramRunner.GetField<CheckBox>(formMain, "ctrlCheckExportOverwrite");
                Assert.Equal(size, ProgramRunner.OnUi(form, () => form.ClientSize));
                Assert.Equal(overwriteChecked, ProgramRunner.OnUi(form, () => overwrite.Checked));
            });
        }

        [Fact]
        public void RegisterDialogRefusesBadKey()
        {
            // No Run sets it in this test. With it set, a refusal comes as an exception rather
            // than as a message box waiting for a click.
            iMessageBox.m_ThrowExceptionInsteadMessageBox = true;
            var lic = new Lic();
            using (var dialog = new DialogRegister(lic, "Sonos_1234"))
            {
                SWF.Control native = dialog.NativeControl;
                // Single fails unless the dialog has exactly one multiline text box.
                var key = ProgramRunner.AllControls(native).OfType<SWF.TextBox>().Single(t => t.Multiline);
                var useKey = (SWF.Button)ProgramRunner.AllControls(native).Single(c => c.Text == "Use key");
                Assert.False(useKey.Enabled);

                key.Text = "this is no key";
                Assert.True(useKey.Enabled);
                // the click of the user
                var refused = Assert.Throws<TargetInvocationException>(() => ProgramRunner.ClickNative(useKey));
                // Reflection wraps what the click handler throws, so the message is read from the
                // inner exception.
                Assert.Equal("Decryption of string 'this is no key' failed!", refused.InnerException.Message);
            }
            Assert.Equal(string.Empty, lic.UserName);
            Assert.True(string.IsNullOrEmpty(CSettings.GetValue("KeyFile")));
        }

        [Fact]
        public void UpdateCheckNamesNewOrLatestVersion()
        {
            // UpdateSite is pointed at this temp folder as a file URI, passed as Run's extra key
            // and value.
            string site = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SonoSaver.UpdateSite");
            string versionFile = System.IO.Path.Combine(site, "JS", "Version.js");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(versionFile));
            string version = Func.GetVersionString(typeof(FormMain).Assembly);

            ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
            {
                ProgramRunner.WaitForText(form, "Scan network for Sonos");
                var checkNow = ProgramRunner.OnUi(form, () => form.MainMenuStrip.Items.OfType<SWF.ToolStripMenuItem>()
                    .SelectMany(menu => menu.DropDownItems.OfType<SWF.ToolStripItem>()).Single(item => item.Text == "Check for update now"));
                // File > Check for update now, as the user clicks it; the message shown comes as an exception
                Func<string> check = () => ProgramRunner.OnUi(form, () =>
                {
                    // Run makes message boxes throw, so the message shown comes back as the
                    // exception text, and null means nothing was shown.
                    try { checkNow.PerformClick(); return null; }
                    catch (Exception ex) { return ex.Message; }
                });

                // 9.9.0 is above the program's version, so both versions are named, split by a tab
                // and CRLF.
                System.IO.File.WriteAllText(versionFile, "var version = \"9.9.0\";");
                string newVersion = check();
                Assert.Contains("Your version:\t" + version + "\r\nOnline version:\t9.9.0", newVersion);
                Assert.EndsWith("Would you like to visit the website now?", newVersion);

                // An equal version is not higher, so the check reports the latest version.
                System.IO.File.WriteAllText(versionFile, "var version = \"" + version + "\";");
                Assert.Equal("This version is the latest version.", check());
            }, "UpdateSite", new Uri(site).AbsoluteUri + "/");
        }
    }
}
