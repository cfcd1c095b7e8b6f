// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto
{
    /// <summary>The platform: always Windows Forms (under Mono) here.</summary>
    public class Platform
    {
        static readonly Platform detected = new Platform();
        public static Platform Detect => detected;
        public bool IsWpf => false;
        public bool IsMac => false;
    }
}

namespace Eto.Forms
{
    public abstract class Widget : IDisposable
    {
        public string ID { get; set; }
        public Platform Platform => Platform.Detect;
        public object Tag { get; set; }
        public virtual void Dispose() { }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData) { KeyData = keyData; }
        internal Keys KeyData { get; }
        public Keys Key => KeyData & ~Keys.ModifierMask;
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons buttons, PointF location) { Buttons = buttons; Location = location; }
        public MouseButtons Buttons { get; }
        public PointF Location { get; }
    }

    /// <summary>Every control wraps one Windows Forms control.</summary>
    public class Control : Widget
    {
        readonly SWF.Control native;
        Font font;
        Cursor cursor;
        bool visible = true;

        protected Control(SWF.Control native)
        {
            this.native = native;
            native.KeyDown += (s, e) =>
            {
                var ke = new KeyEventArgs(KeyConv.FromSWF(e.KeyData));
                OnKeyDown(ke);
                if (ke.Handled) { e.Handled = true; e.SuppressKeyPress = true; }
            };
            native.SizeChanged += (s, e) => SizeChanged?.Invoke(this, EventArgs.Empty);
            native.MouseDoubleClick += (s, e) =>
                OnMouseDoubleClick(new MouseEventArgs(KeyConv.FromSWF(e.Button), new PointF(e.X, e.Y)));
            native.LostFocus += (s, e) => OnLostFocus(EventArgs.Empty);
        }

        public SWF.Control NativeControl => native;

        /// <summary>The container or layout that holds this control (set when it is put there).</summary>
        public Container Parent { get; internal set; }

        /// <summary>The window this control is in; a window returns itself.</summary>
        public Window ParentWindow
        {
            get
            {
                for (Control c = this; c != null; c = c.Parent)
                    if (c is Window w) return w;
                return null;
            }
        }

        public bool Enabled { get => native.Enabled; set => native.Enabled = value; }

        public virtual bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                native.Visible = value;
                RequestLayout();
            }
        }

        public Size Size
        {
            get => Size.FromSD(native.Size);
            set
            {
                UserSize = value;
                var s = native.Size;
                native.Size = new SD.Size(value.Width >= 0 ? value.Width : s.Width, value.Height >= 0 ? value.Height : s.Height);
                RequestLayout();
            }
        }
        public int Width { get => native.Width; set => Size = new Size(value, UserSize.Height); }
        public int Height { get => native.Height; set => Size = new Size(UserSize.Width, value); }

        /// <summary>Size the program asked for (-1 = from the content).</summary>
        internal Size UserSize = new Size(-1, -1);

        public Color BackgroundColor
        {
            get => new Color(native.BackColor);
            set
            {
                try { native.BackColor = value.Native; }
                catch (ArgumentException)
                {
                    // this kind of control cannot be see-through: take the colour behind it
                    native.BackColor = SD.SystemColors.Control;
                }
            }
        }
        public Color TextColor { get => new Color(native.ForeColor); set => native.ForeColor = value.Native; }

        public Font Font
        {
            get => font ?? new Font(native.Font);
            set { font = value; native.Font = value?.Native; RequestLayout(); }
        }

        public Cursor Cursor
        {
            get => cursor;
            set { cursor = value; native.Cursor = value?.Native ?? SWF.Cursors.Default; }
        }

        public void Focus() => native.Focus();

        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<EventArgs> SizeChanged;
        public event EventHandler<MouseEventArgs> MouseDoubleClick;
        public event EventHandler<EventArgs> LostFocus;

        protected void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected void OnMouseDoubleClick(MouseEventArgs e) => MouseDoubleClick?.Invoke(this, e);
        protected void OnLostFocus(EventArgs e) => LostFocus?.Invoke(this, e);

        /// <summary>Size the layouts give this control from its content; default asks Windows Forms.</summary>
        protected internal virtual Size GetPreferredSize() => Size.FromSD(native.GetPreferredSize(SD.Size.Empty));

        /// <summary>Preferred size when at most <paramref name="maxWidth"/> pixels are free (wrapping text, layouts).</summary>
        internal virtual Size Measure(int maxWidth) => GetPreferredSize();

        /// <summary>Measure, honouring a Size/Width/Height the program set.</summary>
        internal Size MeasureWithUser(int maxWidth)
        {
            if (UserSize.Width >= 0 && UserSize.Height >= 0) return UserSize;
            var m = Measure(UserSize.Width >= 0 ? UserSize.Width : maxWidth);
            return new Size(UserSize.Width >= 0 ? UserSize.Width : m.Width, UserSize.Height >= 0 ? UserSize.Height : m.Height);
        }

        /// <summary>Children one level below (Container.Children walks these).</summary>
        internal virtual IEnumerable<Control> LogicalChildren => Enumerable.Empty<Control>();

        /// <summary>Something that changes sizes happened: lay out again from the top down.</summary>
        internal void RequestLayout()
        {
            var chain = new List<Control>();
            for (Control c = this is Container ? this : Parent; c != null; c = c.Parent) chain.Add(c);
            for (int i = chain.Count - 1; i >= 0; i--) chain[i].NativeControl.PerformLayout();
        }

        public override void Dispose() => native.Dispose();
    }

    public abstract class Container : Control
    {
        protected Container(SWF.Control native) : base(native)
        {
            native.Layout += (s, e) => ArrangeChildren();
        }

        /// <summary>All controls below this one, at any depth.</summary>
        public IEnumerable<Control> Children
        {
            get
            {
                foreach (var c in LogicalChildren)
                {
                    if (c == null) continue;
                    yield return c;
                    if (c is Container cc)
                        foreach (var d in cc.Children) yield return d;
                }
            }
        }

        /// <summary>Where the children's native controls live (a window puts them into its form).</summary>
        internal virtual SWF.Control Host => NativeControl;

        /// <summary>Computes and sets the bounds of the children.</summary>
        internal virtual void ArrangeChildren() { }

        /// <summary>Puts a control under this container: Parent and native parent.</summary>
        internal void Adopt(Control child)
        {
            if (child == null) return;
            if (child.Parent != null && child.Parent != this) child.Parent.Release(child);
            child.Parent = this;
            if (child.NativeControl.Parent != Host)
            {
                child.NativeControl.Parent?.Controls.Remove(child.NativeControl);
                Host.Controls.Add(child.NativeControl);
            }
        }

        /// <summary>Takes a control out of this container.</summary>
        internal void Orphan(Control child)
        {
            if (child == null || child.Parent != this) return;
            child.Parent = null;
            if (child.NativeControl.Parent == Host) Host.Controls.Remove(child.NativeControl);
        }

        /// <summary>The child moves into another container: forget it here.</summary>
        internal virtual void Release(Control child) => Orphan(child);

        /// <summary>Sets a child's bounds; lays the child out again even if its size stayed.</summary>
        internal static void Place(Control child, SD.Rectangle r)
        {
            if (r.Width < 0) r.Width = 0;
            if (r.Height < 0) r.Height = 0;
            var n = child.NativeControl;
            bool same = n.Bounds.Size == r.Size;
            n.Bounds = r;
            if (same && child is Container) n.PerformLayout();
        }
    }
}
