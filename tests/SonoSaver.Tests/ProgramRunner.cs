using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SonoSaver.Base;
using SonoSaver.eto.Data;
using SWF = System.Windows.Forms;

namespace SonoSaver.Tests
{
    /// <summary>
    /// Starts the program as a user does (its Main, on a thread of its own) and works on its window.
    /// </summary>
    internal static class ProgramRunner
    {
        // nothing listens on the discard port of this machine: the scan at start-up finds no speaker
        public const string NoSpeakerZone = "http://127.0.0.1:9/xml/device_description.xml";

        // Mono's WinForms marshals to the thread that made the first window: all starts run on one thread, one after the other
        private static readonly BlockingCollection<Action> m_starts;

        /// <summary>
        /// This is set before any settings are read, so every start in the tests reads and writes
        /// this folder only.
        /// </summary>
        static ProgramRunner()
        {
            // the tests' settings folder, not the user's (Mono's application data folder)
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SonoSaver.Tests"));
            m_starts = StartUiThread();
        }

        private static BlockingCollection<Action> StartUiThread()
        {
            var starts = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                // Each start runs Main to its end, so the next start waits until the window before
                // it has closed.
                foreach (Action start in starts.GetConsumingEnumerable())
                {
                    start();
                }
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment, which must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return starts;
        }

        /// <param name="settings">key, value, key, value ... saved before the start</param>
        public static void Run(string[] args, Action<SWF.Form, eto.FormMain> whileOpen, params string[] settings)
        {
            // Message boxes become exceptions, so no modal dialog blocks the UI thread.
            iMessageBox.m_ThrowExceptionInsteadMessageBox = true;
            CSettings.SetValue("Zones", ControlHelper.ConvertToString(new List<string> { NoSpeakerZone }));
            CSettings.SetValue("AutoCheckUpdate", false);
            // the search for speakers (also after each scan that finds some) goes to this machine, not to the multicast address
            CSettings.SetValue("DiscoveryAddress", "127.0.0.1");
            // Settings come in pairs; an odd count throws IndexOutOfRangeException.
            for (int i = 0; i < settings.Length; i += 2)
            {
                CSettings.SetValue(settings[i], settings[i + 1]);
            }
            CSettings.SaveSettings();
            // what a new process knows of the speakers: nothing
            Sonos.Discovery.Zones.Clear();
            Sonos.Discovery.ZoneGroups.Clear();
            Sonos.Discovery.SonosSystems.Clear();
            Sonos.QueryDevice.Playlists.Clear();
            // a new start knows only the settings file
            typeof(CSettings).GetField("m_dataSetSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new DataSetSettings());

            Exception error = null;
            var ended = new ManualResetEventSlim();
            m_starts.Add(() =>
            {
                // Invoke wraps what Main throws in TargetInvocationException. ended is set in
                // every case, so the closing wait returns.
                try { typeof(eto.FormMain).Assembly.EntryPoint.Invoke(null, new object[] { args }); }
                catch (Exception ex) { error = ex; }
                ended.Set();
            });

            // Stops early with Main's error if Main fails before a window shows.
            SWF.Form form = WaitFor(() => SWF.Application.OpenForms.Cast<SWF.Form>().FirstOrDefault(), () => error);
            // the main window as CSettings holds it (it registers its controls there)
            var windows = (List<Eto.Forms.Window>)typeof(CSettings).GetField("m_windows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var formMain = OnUi(form, () => windows.OfType<eto.FormMain>().Single());
            try
            {
                whileOpen(form, formMain);
            }
            finally
            {
                // The window is closed even when whileOpen fails, so Main returns and frees the
                // thread for the next start.
                OnUi(form, () => { form.Close(); return true; });
                ended.Wait(30000);
            }
            if (error != null)
            {
                throw error;
            }
        }

        public static T WaitFor<T>(Func<T> get, Func<Exception> error = null) where T : class
        {
            // Polls every 100 ms for at most 60 s. A value found wins over an error seen in the
            // same round.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end)
            {
                T value = get();
                if (value != null)
                {
                    return value;
                }
                if (error?.Invoke() != null)
                {
                    throw error();
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException();
        }

        public static T OnUi<T>(SWF.Control control, Func<T> func)
        {
            // Blocks until func has run on the UI thread; its exceptions come back to the caller.
            return (T)control.Invoke(func);
        }

        /// <summary>Waits until the user can click that control of the window, and returns its native control.</summary>
        public static SWF.Control WaitUntilEnabled(SWF.Form form, eto.FormMain formMain, string name)
        {
            var control = GetField<Eto.Forms.Control>(formMain, name).NativeControl;
            return WaitFor(() => OnUi(form, () => control.Enabled && control.Visible ? control : null));
        }

        /// <summary>Clicks that button of the window as a user does, once it can be clicked.</summary>
        public static void Click(SWF.Form form, eto.FormMain formMain, string name)
        {
            var control = WaitUntilEnabled(form, formMain, name);
            OnUi(form, () => { ClickNative(control); return true; });
        }

        /// <summary>The click of the user on a native control (what its handler throws comes as TargetInvocationException).</summary>
        public static void ClickNative(SWF.Control control)
        {
            // OnClick is protected, hence reflection. It raises Click without any mouse events.
            typeof(SWF.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        public static T GetField<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static IEnumerable<SWF.Control> AllControls(SWF.Control control)
        {
            foreach (SWF.Control child in control.Controls)
            {
                yield return child;
                foreach (SWF.Control grandChild in AllControls(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>Waits until the window shows a control with that text, and returns it.</summary>
        public static SWF.Control WaitForText(SWF.Form form, string text)
        {
            try
            {
                return WaitFor(() => OnUi(form, () => AllControls(form).FirstOrDefault(c => c.Visible && c.Text == text)));
            }
            catch (TimeoutException)
            {
                throw new TimeoutException("'" + text + "' not shown; shown: " + string.Join(" | ", OnUi(form, () => AllControls(form).Where(c => c.Visible).Select(c => c.Text).ToList())));
            }
        }
    }
}
