/*
 * Tests the program's speaker work (scanning, adding a speaker, backup, restore and export) by
 * running its main window against test speakers on loopback addresses. TestSpeaker builds each
 * speaker's data, starts it, and exposes its private lock so a test can freeze its answers or
 * change its data between calls. Each test starts its speakers, runs the program through
 * ProgramRunner with settings passed as name/value pairs, and drives the window by clicking
 * buttons and setting private controls. It then checks the window's text, the saved settings, the
 * files written, or what the speaker itself now holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Eto.Forms;
using SonoSaver.Base;
using SonoSaver.eto.Data;
using SonosSpeaker;
using Xunit;
using SWF = System.Windows.Forms;

namespace SonoSaver.Tests
{
    /// <summary>A speaker stand-in on a loopback address of its own (each test has its own address).</summary>
    internal static class TestSpeaker
    {
        public static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        public static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";

        /// <summary>The data file of a speaker: its room and its playlists of tracks "playlist n".</summary>
        public static XElement Data(string zoneName, params (string title, int tracks)[] playlists)
        {
            // The sonosID removes spaces from the room name, so "Living Room" gives
            // "Sonos_LivingRoom". Playlist ids count from 1 in argument order ("SQ:1", "SQ:2",
            // ...), and items are titled "<playlist> 1" to "<playlist> n". A count of 0 gives an
            // empty container.
            return new XElement(Didl + "speaker", new XAttribute("zoneName", zoneName), new XAttribute("sonosID", "Sonos_" + zoneName.Replace(" ", "")),
                new XAttribute(XNamespace.Xmlns + "dc", Dc.NamespaceName),
                playlists.Select((p, i) => new XElement(Didl + "container", new XAttribute("id", "SQ:" + (i + 1)), new XElement(Dc + "title", p.title),
                    Enumerable.Range(1, p.tracks).Select(n => new XElement(Didl + "item", new XElement(Dc + "title", p.title + " " + n), new XElement(Dc + "creator", "Artist"),
                        new XElement(Didl + "res", new XAttribute("protocolInfo", "x-file-cifs:*:audio/mpeg:*"), new XAttribute("duration", "0:03:00"), "x-file-cifs://nas/" + n + ".mp3"))))));
        }

        /// <summary>
        /// Starts the speaker before returning it; callers dispose it through using when the test
        /// ends.
        /// </summary>
        public static Speaker Start(string address, XElement data)
        {
            var speaker = new Speaker(address, data);
            speaker.Start();
            return speaker;
        }

        /// <summary>The lock the speaker answers each call under: while it is held, the speaker answers nothing.</summary>
        public static object Lock(Speaker speaker)
        {
            // Reads the private m_lock field by reflection. Tests hold it in a lock block either
            // to keep the speaker from answering or to change its data without the speaker reading
            // it at the same time.
            return typeof(Speaker).GetField("m_lock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(speaker);
        }

        public static int CountItems(string didl)
        {
            // Counts item elements at any depth of the DIDL answer; one item is one track.
            return XDocument.Parse(didl).Descendants(Didl + "item").Count();
        }
    }

    /// <summary>
    /// The work with a speaker (scan, add, backup, restore, export), run in the program's window against speaker stand-ins.
    /// </summary>
    [Collection("Program")]
    public class SpeakerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty temp folder
        /// for backup and export files.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "SonoSaverSpeakerTests_" + Guid.NewGuid().ToString("N"));

        public SpeakerTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            // Deletes the folder recursively, together with every file a test wrote into it.
            Directory.Delete(m_folder, true);
        }

        private static string Zones(params Speaker[] speakers)
        {
            // Uses the same list format the program stores, so the result can be given as the
            // "Zones" setting or compared with CSettings.GetValue("Zones").
            return ControlHelper.ConvertToString(speakers.Select(s => s.Location).ToList());
        }

        private static string Selection(params string[] playlistIds)
        {
            // Builds the saved playlist selection from ids such as "SQ:1"; ids not listed start
            // out unselected.
            return ControlHelper.ConvertToString(playlistIds.ToList());
        }

        private static string LogText(SWF.Form form, eto.FormMain formMain)
        {
            // Reads the private log control by field name on the UI thread, through its native
            // text.
            return ProgramRunner.OnUi(form, () => ProgramRunner.GetField<Control>(formMain, "ctrlLog").NativeControl.Text);
        }

        private static string InfoText(SWF.Form form, eto.FormMain formMain)
        {
            return ProgramRunner.OnUi(form, () => ProgramRunner.GetField<Control>(formMain, "ctrlInfo").NativeControl.Text);
        }

        private static List<DataSetSonos.PlaylistRow> PlaylistTree(SWF.Form form, eto.FormMain formMain)
        {
            // Copies the playlist rows on the UI thread. The list holds the rows themselves, so
            // setting Selected on one changes the program's table.
            return ProgramRunner.OnUi(form, () => ProgramRunner.GetField<DataSetSonos.PlaylistDataTable>(formMain, "m_dataTablePlaylists").ToList());
        }

        [Fact]
        public void ScanAtStartShowsTheSystemsOfTheSavedZones()
        {
            using (var livingRoom = TestSpeaker.Start("127.0.0.21", TestSpeaker.Data("Living Room", ("Evening", 2))))
            using (var kitchen = TestSpeaker.Start("127.0.0.22", TestSpeaker.Data("Kitchen", ("Morning", 1))))
            {
                // The speakers are only known through the "Zones" setting, so they show up through
                // the scan done at startup, not through discovery.
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    ProgramRunner.WaitForText(form, "Living Room (127.0.0.21)" + Environment.NewLine + "Kitchen (127.0.0.22)");
                    ProgramRunner.WaitForText(form, "Your Sonos ID: Sonos_LivingRoom");
                    var systems = ProgramRunner.GetField<DropDown>(formMain, "ctrlSystems");
                    // Counts 0 while the drop-down is hidden, so the assertion needs it both
                    // visible and holding both systems.
                    Assert.Equal(2, ProgramRunner.OnUi(form, () => systems.Visible ? systems.Items.Count : 0));

                    // one branch of playlists a system, their ids hold the system's location
                    Assert.Equal(new[] { "Playlists (Living Room)", "Evening", "Playlists (Kitchen)", "Morning" }, PlaylistTree(form, formMain).Select(r => r.Name));
                    // Row 3 is "Morning": its id is the playlist id and the system's location
                    // joined by ";".
                    Assert.Equal("SQ:1;" + kitchen.Location, PlaylistTree(form, formMain)[3].Id);
                }, "Zones", Zones(livingRoom, kitchen));
            }
        }

        [Fact]
        public void ScanButtonFindsTheSpeakerThroughDiscovery()
        {
            using (var office = TestSpeaker.Start("127.0.0.23", TestSpeaker.Data("Office", ("Focus", 1))))
            {
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    // No zones are saved, so the startup scan finds nothing. Only the Scan button
                    // uses the DiscoveryAddress setting.
                    ProgramRunner.WaitForText(form, "No Sonos zones could be found in your network.");
                    ProgramRunner.Click(form, formMain, "ctrlBtnScan");

                    ProgramRunner.WaitForText(form, "Office (127.0.0.23)");
                    // Row 0 is the tree's root, so row 1 is the speaker's first playlist.
                    Assert.Equal("Focus", PlaylistTree(form, formMain)[1].Name);
                    // A successful scan saves the found zone in the settings.
                    Assert.Equal(Zones(office), CSettings.GetValue("Zones"));
                }, "DiscoveryAddress", "127.0.0.23");
            }
        }

        [Fact]
        public void AddSpeakerByAddress()
        {
            using (var bedroom = TestSpeaker.Start("127.0.0.24", TestSpeaker.Data("Bedroom", ("Sleep", 1))))
            {
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    ProgramRunner.WaitForText(form, "No Sonos zones could be found in your network.");
                    // the dialog is modal: the click returns when it closes
                    var link = (SWF.LinkLabel)ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlLinkBtnConnected");
                    // OnLinkClicked is protected, so it is called by reflection with the label's
                    // first link.
                    var onLinkClicked = typeof(SWF.LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
                    // BeginInvoke queues the click, so the test thread is not blocked by the modal
                    // dialog.
                    form.BeginInvoke((Action)(() => onLinkClicked.Invoke(link, new object[] { new SWF.LinkLabelLinkClickedEventArgs(link.Links[0]) })));
                    // Waits until a form other than the main window is open; that is the dialog.
                    SWF.Form dialog = ProgramRunner.WaitFor(() => ProgramRunner.OnUi(form, () => SWF.Application.OpenForms.Cast<SWF.Form>().FirstOrDefault(f => f != form)));

                    // the message the click shows (an exception in the tests), null when there is none
                    string Add(string address) => ProgramRunner.OnUi(dialog, () =>
                    {
                        // The dialog has exactly one text box; Single throws if that changes.
                        ProgramRunner.AllControls(dialog).OfType<SWF.TextBox>().Single().Text = address;
                        var add = ProgramRunner.AllControls(dialog).Single(c => c.Text == "Add speaker");
                        // The click runs through reflection, so an exception thrown by the handler
                        // arrives wrapped, and its inner message is the one that is checked.
                        try { ProgramRunner.ClickNative(add); }
                        catch (TargetInvocationException ex) { return ex.InnerException.Message; }
                        return null;
                    });
                    // Checked in order: a malformed address is rejected, an unused loopback
                    // address times out, and only the running speaker is added.
                    Assert.Equal("1.2.3 is not a valid IPv4 address.", Add("1.2.3"));
                    Assert.Equal("Speaker with IP address 127.0.0.29 didn't answer, please check the address.", Add("127.0.0.29"));
                    Assert.Null(Add("127.0.0.24"));

                    ProgramRunner.WaitForText(form, "Bedroom (127.0.0.24)");
                    Assert.Equal(Zones(bedroom), CSettings.GetValue("Zones"));
                });
            }
        }

        private static List<DataSetSonos> ReadBackups(string file)
        {
            using (ZipArchive zip = ZipFile.OpenRead(file))
            {
                // One backup file is a zip with one XML data set per backup run; each entry is
                // read into its own data set before the archive is closed.
                return zip.Entries.Select(entry =>
                {
                    var dataSet = new DataSetSonos();
                    using (Stream stream = entry.Open())
                        dataSet.ReadXml(stream);
                    return dataSet;
                }).ToList();
            }
        }

        [Fact]
        public void BackupWritesTheSelectedPlaylists()
        {
            string file = Path.Combine(m_folder, "playlists.sonosbackup");
            // Four playlists: 25 tracks to test the limit, 3, none, and one left out of the saved
            // selection (only SQ:1 to SQ:3 are selected).
            using (var speaker = TestSpeaker.Start("127.0.0.25", TestSpeaker.Data("Living Room", ("Evening", 25), ("Morning", 3), ("Silence", 0), ("Not selected", 1))))
            {
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    ProgramRunner.Click(form, formMain, "ctrlBtnBackup");
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    var append = ProgramRunner.GetField<CheckBox>(formMain, "ctrlCheckBackupAppend");
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<FilePicker>(formMain, "ctrlFilePickerBackup").FilePath = file);
                    ProgramRunner.OnUi(form, () => append.Checked = false);
                    // The steps go Backup, Next, file and append choice, Next, then Start; the
                    // start button is enabled again once the backup has finished.
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartBackup");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartBackup");

                    DataSetSonos backup = ReadBackups(file).Single();
                    // unregistered: 20 tracks a playlist; an empty playlist is left out
                    Assert.Equal(new[] { "Evening", "Morning" }, backup.Playlist.Select(p => p.Name));
                    Assert.Equal(new[] { 20, 3 }, backup.Playlist.Select(p => p.GetPlaylistTrackRows().Length));
                    // Sorted by position, the last kept track is "Evening 20": the first 20 tracks
                    // are kept and the last 5 skipped.
                    Assert.Equal("Evening 20", backup.Playlist.First().GetPlaylistTrackRows().OrderBy(t => t.Position).Last().TrackRow.Title);
                    Assert.Equal("Sonos_LivingRoom", backup.Info.FindByKey("SonosID").Value);
                    Assert.Contains("Unregistered version: skipping 5 tracks.", LogText(form, formMain));

                    ProgramRunner.OnUi(form, () => append.Checked = true);
                    // Without this pause, the second run could get the same entry name as the
                    // first one.
                    System.Threading.Thread.Sleep(1000); // a backup is named by its second
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartBackup");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartBackup");
                    // With append on, the second run adds an entry instead of replacing the file.
                    Assert.Equal(2, ReadBackups(file).Count);

                    // the speaker answers no call for 20 s: the backup is cancelled, nothing more is loaded or written
                    lock (TestSpeaker.Lock(speaker))
                    {
                        ProgramRunner.Click(form, formMain, "ctrlBtnStartBackup");
                        // Returns as soon as the log reports the cancel; the lock is then released
                        // so the speaker answers again.
                        ProgramRunner.WaitFor(() => LogText(form, formMain).Contains("took longer than 20s --> cancelling.") ? string.Empty : null);
                    }
                    // Gives the cancelled run time for any late write before the entry count is
                    // checked again.
                    System.Threading.Thread.Sleep(2000);
                    Assert.Equal(2, ReadBackups(file).Count);
                }, "Zones", Zones(speaker), "FormMain_ctrlPlaylists", Selection("SQ:1", "SQ:2", "SQ:3"));
            }
        }

        [Fact]
        public void RestorePutsThePlaylistsOnTheSpeaker()
        {
            // a backup as a registered version writes it: more than 20 tracks a playlist
            string file = Path.Combine(m_folder, "registered.sonosbackup");
            var backup = new DataSetSonos();
            foreach (var (name, tracks) in new[] { ("Evening", 25), ("Morning", 1) })
            {
                // Marked selected so the restore takes it; ExportTests.AddTrack adds the track
                // row, and position n keeps the tracks in order.
                var playlist = backup.Playlist.AddPlaylistRow("SQ:" + name, name, true);
                for (int n = 0; n < tracks; n++)
                    backup.PlaylistTrack.AddPlaylistTrackRow(playlist, ExportTests.AddTrack(backup, name + n, name + " " + n, "Artist", "Album", "x-file-cifs://nas/" + name + n + ".mp3", "0:03:00", n), n);
            }
            backup.Info.AddInfoRow("Date", new DateTime(2026, 12, 1, 20, 0, 0));
            Directory.CreateDirectory(Path.Combine(m_folder, "zip"));
            // Written with its schema, in a folder that is then zipped, so the file looks like a
            // backup the program wrote.
            backup.WriteXml(Path.Combine(m_folder, "zip", "2026-12-01--20-00-00.xml"), System.Data.XmlWriteMode.WriteSchema);
            ZipFile.CreateFromDirectory(Path.Combine(m_folder, "zip"), file);

            // The speaker already has a playlist named as "Evening" will be named when restored,
            // so the restore has a name clash to resolve.
            using (var speaker = TestSpeaker.Start("127.0.0.26", TestSpeaker.Data("Living Room", ("Evening (unregistered)", 2))))
            {
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    ProgramRunner.Click(form, formMain, "ctrlBtnRestore");
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<FilePicker>(formMain, "ctrlFilePickerRestore").FilePath = file);
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<DropDown>(formMain, "ctrlRestoreNameModes").SelectedKey = "RenameExisting");
                    // The preview is logged once the name mode is chosen, before anything is
                    // written to the speaker.
                    Assert.Contains("The following existing playlist will be renamed to:" + Environment.NewLine + "- Evening (unregistered) (old)", LogText(form, formMain));
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartRestore");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartRestore");

                    // the tree shows the playlists as the speaker now has them
                    Assert.Equal(new[] { "Playlists", "Evening (unregistered) (old)", "Evening (unregistered)", "Morning (unregistered)" }, PlaylistTree(form, formMain).Select(r => r.Name));
                    // Asks the speaker directly: the old playlist keeps 2 tracks, Evening gets 20
                    // of its 25, and Morning gets 1.
                    Assert.Equal(new[] { 2, 20, 1 }, new[] { "SQ:1", "SQ:2", "SQ:3" }.Select(id => TestSpeaker.CountItems(Sonos.QueryDevice.GetByIdString(speaker.Location, id))));
                    Assert.Contains("Unregistered version: skipping 5 tracks.", LogText(form, formMain));
                }, "Zones", Zones(speaker));
            }
        }

        [Fact]
        public void ExportWritesTheChosenColumns()
        {
            // Kept in a variable so the test can later add a broken container to the running
            // speaker's data.
            XElement data = TestSpeaker.Data("Living Room", ("Evening", 2), ("Silence", 0));
            using (var speaker = TestSpeaker.Start("127.0.0.27", data))
            {
                ProgramRunner.Run(new[] { "/en" }, (form, formMain) =>
                {
                    ProgramRunner.Click(form, formMain, "ctrlBtnExport");
                    ProgramRunner.Click(form, formMain, "ctrlBtnReloadPlaylists");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnReloadPlaylists");
                    // The reload of the playlists is done once the reload button is enabled again.
                    Assert.Equal("Select the playlists to export into files.", InfoText(form, formMain));
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<FilePicker>(formMain, "ctrlFilePickerExportFolder").FilePath = m_folder);
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<DropDown>(formMain, "ctrlExportType").SelectedKey = "CSV");
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.Click(form, formMain, "ctrlBtnNext");
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartExport");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartExport");

                    // The header row comes from the m_selectedCsvColumns setting; each track is
                    // written as one quoted row.
                    Assert.Equal(new[] { "\"Titel\",\"Artist\"", "\"Evening 1\",\"Artist\"", "\"Evening 2\",\"Artist\"" },
                        File.ReadAllLines(Path.Combine(m_folder, "Evening.csv")));

                    // one file for all playlists, saved though the last one is empty
                    ProgramRunner.OnUi(form, () => ProgramRunner.GetField<DropDown>(formMain, "ctrlExportType").SelectedKey = "iTunes XML");
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartExport");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartExport");
                    Assert.Contains("<string>Evening 2</string>", File.ReadAllText(Path.Combine(m_folder, "Evening.xml")));

                    // only the empty playlist: no file written, and the info says so
                    ProgramRunner.OnUi(form, () => PlaylistTree(form, formMain).Single(r => r.Name == "Evening").Selected = false);
                    ProgramRunner.Click(form, formMain, "ctrlBtnStartExport");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnStartExport");
                    Assert.Equal("There are no playlists left to export.", InfoText(form, formMain));

                    // the speaker answers a playlist without an id: the reload reports the error
                    ProgramRunner.Click(form, formMain, "ctrlBtnBack");
                    ProgramRunner.Click(form, formMain, "ctrlBtnBack");
                    // Held while the data is changed, so the speaker does not read it in the
                    // middle of the change.
                    lock (TestSpeaker.Lock(speaker))
                        data.Add(new XElement(TestSpeaker.Didl + "container", new XElement(TestSpeaker.Dc + "title", "No id")));
                    ProgramRunner.Click(form, formMain, "ctrlBtnReloadPlaylists");
                    ProgramRunner.WaitUntilEnabled(form, formMain, "ctrlBtnReloadPlaylists");
                    Assert.StartsWith("Error: ", InfoText(form, formMain));
                }, "Zones", Zones(speaker), "FormMain_ctrlPlaylistsExport", Selection("SQ:1", "SQ:2"), "m_selectedCsvColumns", "Title\u001ETitel\u001DCreator\u001EArtist");
            }
        }
    }
}
