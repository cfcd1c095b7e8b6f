// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>A top-level window over a Windows Forms Form. Its content sits below the menu, inside Padding.</summary>
    public abstract class Window : Panel
    {
        MenuBar menu;
        bool clientSizeSet;

        protected Window(SWF.Form native) : base(native)
        {
            native.StartPosition = SWF.FormStartPosition.WindowsDefaultLocation;
            native.Load += (s, e) =>
            {
                BeforeLoad();
                Load?.Invoke(this, EventArgs.Empty);
            };
            native.FormClosed += (s, e) => Closed?.Invoke(this, EventArgs.Empty);
        }

        internal SWF.Form NativeForm => (SWF.Form)NativeControl;

        public string Title { get => NativeForm.Text; set => NativeForm.Text = value ?? string.Empty; }

        int MenuHeight => menu != null ? menu.Native.Height : 0;

        /// <summary>Size of the area below the menu.</summary>
        public Size ClientSize
        {
            get
            {
                var s = NativeForm.ClientSize;
                return new Size(s.Width, s.Height - MenuHeight);
            }
            set
            {
                clientSizeSet = true;
                NativeForm.ClientSize = new SD.Size(value.Width, value.Height + MenuHeight);
            }
        }

        public Size MinimumSize
        {
            get => Size.FromSD(NativeForm.MinimumSize);
            set => NativeForm.MinimumSize = value.ToSD();
        }

        /// <summary>Position on the screen (of the normal, not maximised, window).</summary>
        public Point Location
        {
            get => Point.FromSD(NativeForm.WindowState == SWF.FormWindowState.Normal ? NativeForm.Location : NativeForm.RestoreBounds.Location);
            set
            {
                NativeForm.StartPosition = SWF.FormStartPosition.Manual;
                NativeForm.Location = value.ToSD();
            }
        }

        public WindowState WindowState
        {
            get => NativeForm.WindowState == SWF.FormWindowState.Maximized ? WindowState.Maximized
                 : NativeForm.WindowState == SWF.FormWindowState.Minimized ? WindowState.Minimized : WindowState.Normal;
            set => NativeForm.WindowState = value == WindowState.Maximized ? SWF.FormWindowState.Maximized
                 : value == WindowState.Minimized ? SWF.FormWindowState.Minimized : SWF.FormWindowState.Normal;
        }

        public bool Resizable
        {
            get => NativeForm.FormBorderStyle == SWF.FormBorderStyle.Sizable;
            set
            {
                NativeForm.FormBorderStyle = value ? SWF.FormBorderStyle.Sizable : SWF.FormBorderStyle.FixedDialog;
                NativeForm.MaximizeBox = value;
            }
        }

        /// <summary>The window's menu, shown as a native menu strip at the top.</summary>
        public MenuBar Menu
        {
            get => menu;
            set
            {
                var keep = ClientSize;
                if (menu != null) { NativeForm.Controls.Remove(menu.Native); NativeForm.MainMenuStrip = null; }
                menu = value;
                if (menu != null)
                {
                    menu.Build();
                    menu.Native.Dock = SWF.DockStyle.Top;
                    NativeForm.Controls.Add(menu.Native);
                    NativeForm.MainMenuStrip = menu.Native;
                }
                if (clientSizeSet) ClientSize = keep;
                RequestLayout();
            }
        }

        public override bool Visible
        {
            get => NativeForm.Visible;
            set => NativeForm.Visible = value;
        }

        internal override SD.Rectangle ContentArea
        {
            get
            {
                var r = NativeForm.ClientRectangle;
                int m = MenuHeight;
                return new SD.Rectangle(r.X, r.Y + m, r.Width, r.Height - m);
            }
        }

        /// <summary>Raised when the window is about to be shown.</summary>
        public event EventHandler<EventArgs> Load;

        /// <summary>Raised once the window has been closed (handlers in the order they were added).</summary>
        public event EventHandler<EventArgs> Closed;

        /// <summary>Closes the window, a disabled one too (Mono's WinForms ignores Close on a disabled form).</summary>
        public void Close()
        {
            NativeForm.Enabled = true;
            NativeForm.Close();
        }

        /// <summary>Before showing: a window without a set ClientSize takes its content's size.</summary>
        internal void BeforeLoad()
        {
            if (!clientSizeSet)
            {
                var screen = SWF.Screen.PrimaryScreen.WorkingArea;
                int maxW = Math.Min(640, screen.Width - 40);
                var want = Measure(maxW);
                NativeForm.ClientSize = new SD.Size(Math.Max(300, Math.Min(want.Width, maxW)), Math.Min(want.Height, screen.Height - 80) + MenuHeight);
            }
            NativeForm.PerformLayout();
        }
    }

    /// <summary>A normal window (the main window).</summary>
    public class Form : Window
    {
        public Form() : base(new SWF.Form()) { }
    }

    /// <summary>A modal dialog.</summary>
    public class Dialog : Window
    {
        Button defaultButton, abortButton;

        public Dialog() : base(new SWF.Form { ShowInTaskbar = false, MinimizeBox = false })
        {
            Resizable = false;
            NativeForm.StartPosition = SWF.FormStartPosition.CenterParent;
        }

        /// <summary>Button clicked by Enter.</summary>
        public Button DefaultButton
        {
            get => defaultButton;
            set { defaultButton = value; NativeForm.AcceptButton = (SWF.IButtonControl)value?.NativeControl; }
        }

        /// <summary>Button clicked by Escape.</summary>
        public Button AbortButton
        {
            get => abortButton;
            set { abortButton = value; NativeForm.CancelButton = (SWF.IButtonControl)value?.NativeControl; }
        }

        /// <summary>Shows the dialog modally over the owner's window; returns when it is closed.</summary>
        public void ShowModal(Control owner)
        {
            var ownerForm = owner?.ParentWindow?.NativeForm;
            if (ownerForm != null) NativeForm.ShowDialog(ownerForm);
            else NativeForm.ShowDialog();
        }
    }
}
