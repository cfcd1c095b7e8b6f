// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Threading;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>
    /// A timer whose Elapsed runs on the UI thread. It may be started and stopped from other threads:
    /// those calls are handed to the UI thread through the synchronisation context seen at construction.
    /// </summary>
    public class UITimer : Widget
    {
        readonly SWF.Timer timer;
        readonly SynchronizationContext context;
        readonly int uiThread;
        double interval = 1;

        public UITimer()
        {
            context = SynchronizationContext.Current;
            uiThread = Thread.CurrentThread.ManagedThreadId;
            timer = new SWF.Timer { Interval = 1000 };
            timer.Tick += (s, e) => Elapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Interval in seconds.</summary>
        public double Interval
        {
            get => interval;
            set
            {
                interval = value;
                int ms = (int)Math.Max(1, Math.Round(value * 1000));
                OnUI(() => timer.Interval = ms);
            }
        }

        public event EventHandler<EventArgs> Elapsed;

        public void Start() => OnUI(() => { timer.Stop(); timer.Start(); });

        public void Stop() => OnUI(() => timer.Stop());

        public override void Dispose() => OnUI(() => timer.Dispose());

        void OnUI(Action action)
        {
            if (Thread.CurrentThread.ManagedThreadId == uiThread || context == null) action();
            else context.Post(_ => action(), null);
        }
    }
}
