// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>Keys: the key part uses the Windows Forms key codes, the modifiers are flags above them.</summary>
    [Flags]
    public enum Keys
    {
        None = 0,
        Enter = (int)SWF.Keys.Enter,
        Space = (int)SWF.Keys.Space,
        Left = (int)SWF.Keys.Left,
        Right = (int)SWF.Keys.Right,
        Q = (int)SWF.Keys.Q,
        Shift = (int)SWF.Keys.Shift,
        Control = (int)SWF.Keys.Control,
        Alt = (int)SWF.Keys.Alt,
        ModifierMask = Shift | Control | Alt,
    }

    public enum MouseButtons { None = 0, Primary = 1, Alternate = 2, Middle = 4 }

    public static class Keyboard
    {
        /// <summary>Modifier keys held right now.</summary>
        public static Keys Modifiers => KeyConv.FromSWF(SWF.Control.ModifierKeys);
    }

    public class Cursor
    {
        internal SWF.Cursor Native { get; }
        internal Cursor(SWF.Cursor native) { Native = native; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor(SWF.Cursors.Arrow);
    }

    internal static class KeyConv
    {
        // Eto.Forms.Keys reuses the Windows Forms values, so a cast carries key and modifiers over.
        public static Keys FromSWF(SWF.Keys k) => (Keys)(int)k;
        public static SWF.Keys ToSWF(Keys k) => (SWF.Keys)(int)k;

        public static MouseButtons FromSWF(SWF.MouseButtons b)
        {
            var r = MouseButtons.None;
            if ((b & SWF.MouseButtons.Left) != 0) r |= MouseButtons.Primary;
            if ((b & SWF.MouseButtons.Right) != 0) r |= MouseButtons.Alternate;
            if ((b & SWF.MouseButtons.Middle) != 0) r |= MouseButtons.Middle;
            return r;
        }
    }
}
