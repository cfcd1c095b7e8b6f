// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Reflection;
using System.Threading;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>The application: runs the Windows Forms message loop.</summary>
    public class Application : Widget
    {
        Form mainForm;
        readonly SynchronizationContext context;

        public static Application Instance { get; private set; }

        public Application(Platform platform)
        {
            Instance = this;
            SWF.Application.EnableVisualStyles();
            // Background workers started before Run (FormMain's constructor) must complete on this thread.
            SWF.WindowsFormsSynchronizationContext.AutoInstall = true;
            if (!(SynchronizationContext.Current is SWF.WindowsFormsSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new SWF.WindowsFormsSynchronizationContext());
            context = SynchronizationContext.Current;
        }

        /// <summary>Name of the program (its entry assembly).</summary>
        public string Name => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

        /// <summary>Version of the program (its entry assembly).</summary>
        public string Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();

        public bool QuitIsSupported => true;

        /// <summary>Modifier of menu shortcuts (Control here).</summary>
        public Keys CommonModifier => Keys.Control;

        /// <summary>Runs the action on the thread of the application (its UI thread) and waits for it.</summary>
        public void Invoke(Action action) => context.Send(_ => action(), null);

        /// <summary>Shows the form and runs the message loop until it is closed.</summary>
        public void Run(Form form)
        {
            mainForm = form;
            SWF.Application.Run(form.NativeForm);
        }

        /// <summary>Ends the program: closes the main window (so its Closed handlers run).</summary>
        public void Quit()
        {
            if (mainForm != null && !mainForm.NativeForm.IsDisposed) mainForm.Close();
            else SWF.Application.Exit();
        }
    }
}
