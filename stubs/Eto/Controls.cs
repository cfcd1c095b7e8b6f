// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    internal static class TextMeasure
    {
        /// <summary>Size of a text, wrapped at <paramref name="maxWidth"/> when it is given.</summary>
        public static Size Of(string text, SD.Font font, int maxWidth = int.MaxValue)
        {
            if (string.IsNullOrEmpty(text)) text = " ";
            var flags = SWF.TextFormatFlags.NoPadding;
            SD.Size proposed;
            if (maxWidth > 0 && maxWidth < 100000)
            {
                flags |= SWF.TextFormatFlags.WordBreak;
                proposed = new SD.Size(maxWidth, int.MaxValue);
            }
            else proposed = new SD.Size(int.MaxValue, int.MaxValue);
            var s = SWF.TextRenderer.MeasureText(text, font, proposed, flags);
            return new Size(s.Width, s.Height);
        }

        public static SD.ContentAlignment Align(TextAlignment h, VerticalAlignment v)
        {
            int col = h == TextAlignment.Center ? 1 : h == TextAlignment.Right ? 2 : 0;
            int row = v == VerticalAlignment.Center ? 1 : v == VerticalAlignment.Bottom ? 2 : 0;
            // ContentAlignment: TopLeft=1, TopCenter=2, TopRight=4, MiddleLeft=16 ... BottomRight=1024
            return (SD.ContentAlignment)(1 << (row * 4 + col));
        }
    }

    /// <summary>A control showing a text the program can read and set.</summary>
    public abstract class TextControl : Control
    {
        protected TextControl(SWF.Control native) : base(native)
        {
            native.TextChanged += (s, e) => TextChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> TextChanged;

        public string Text
        {
            get => NativeControl.Text;
            set
            {
                NativeControl.Text = value ?? string.Empty;
                if (TextAffectsSize) RequestLayout();
            }
        }

        /// <summary>True when a new text can change the control's preferred size.</summary>
        internal virtual bool TextAffectsSize => true;
    }

    public class Label : TextControl
    {
        TextAlignment textAlignment;
        VerticalAlignment verticalAlignment;

        public Label() : base(new SWF.Label { AutoSize = false, UseMnemonic = false }) { }

        SWF.Label L => (SWF.Label)NativeControl;

        public TextAlignment TextAlignment
        {
            get => textAlignment;
            set { textAlignment = value; L.TextAlign = TextMeasure.Align(textAlignment, verticalAlignment); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => verticalAlignment;
            set { verticalAlignment = value; L.TextAlign = TextMeasure.Align(textAlignment, verticalAlignment); }
        }

        protected internal override Size GetPreferredSize() => Measure(int.MaxValue);

        internal override Size Measure(int maxWidth)
        {
            var s = TextMeasure.Of(Text, NativeControl.Font, maxWidth);
            return new Size(s.Width + 2, s.Height + 2);
        }
    }

    public class LinkButton : TextControl
    {
        public LinkButton() : base(new SWF.LinkLabel { AutoSize = false, UseMnemonic = false, TextAlign = SD.ContentAlignment.MiddleLeft })
        {
            ((SWF.LinkLabel)NativeControl).LinkClicked += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Click;

        protected internal override Size GetPreferredSize()
        {
            var s = TextMeasure.Of(Text, NativeControl.Font);
            return new Size(s.Width + 4, s.Height + 4);
        }
    }

    public class Button : TextControl
    {
        public Button() : base(new SWF.Button { UseMnemonic = false, UseVisualStyleBackColor = true })
        {
            NativeControl.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> Click;

        protected internal override Size GetPreferredSize()
        {
            var s = TextMeasure.Of(Text, NativeControl.Font);
            return new Size(Math.Max(80, s.Width + 24), Math.Max(26, s.Height + 12));
        }
    }

    public class CheckBox : TextControl
    {
        public CheckBox() : base(new SWF.CheckBox { UseMnemonic = false })
        {
            Box.CheckStateChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        SWF.CheckBox Box => (SWF.CheckBox)NativeControl;

        /// <summary>Ticked, not ticked, or null for the third (undetermined) state.</summary>
        public bool? Checked
        {
            get => Box.CheckState == SWF.CheckState.Indeterminate ? (bool?)null : Box.CheckState == SWF.CheckState.Checked;
            set => Box.CheckState = value == null ? SWF.CheckState.Indeterminate : value.Value ? SWF.CheckState.Checked : SWF.CheckState.Unchecked;
        }

        public event EventHandler<EventArgs> CheckedChanged;

        protected internal override Size GetPreferredSize()
        {
            var s = TextMeasure.Of(Text, NativeControl.Font);
            return new Size(s.Width + 24, Math.Max(20, s.Height + 6));
        }
    }

    public class TextBox : TextControl
    {
        public TextBox() : base(new SWF.TextBox()) { }

        SWF.TextBox T => (SWF.TextBox)NativeControl;
        internal override bool TextAffectsSize => false;

        public bool ReadOnly { get => T.ReadOnly; set => T.ReadOnly = value; }

        public bool ShowBorder
        {
            get => T.BorderStyle != SWF.BorderStyle.None;
            set => T.BorderStyle = value ? SWF.BorderStyle.Fixed3D : SWF.BorderStyle.None;
        }

        public TextAlignment TextAlignment
        {
            get => T.TextAlign == SWF.HorizontalAlignment.Center ? TextAlignment.Center
                 : T.TextAlign == SWF.HorizontalAlignment.Right ? TextAlignment.Right : TextAlignment.Left;
            set => T.TextAlign = value == TextAlignment.Center ? SWF.HorizontalAlignment.Center
                 : value == TextAlignment.Right ? SWF.HorizontalAlignment.Right : SWF.HorizontalAlignment.Left;
        }

        protected internal override Size GetPreferredSize() => new Size(120, T.PreferredHeight);
    }

    public class TextArea : TextControl
    {
        public TextArea() : base(new SWF.TextBox { Multiline = true, ScrollBars = SWF.ScrollBars.Vertical, WordWrap = true, AcceptsReturn = true })
        {
        }

        SWF.TextBox T => (SWF.TextBox)NativeControl;
        internal override bool TextAffectsSize => false;

        public bool ReadOnly { get => T.ReadOnly; set => T.ReadOnly = value; }

        /// <summary>Adds text at the end, optionally scrolling there.</summary>
        public void Append(string text, bool scrollToEnd = false)
        {
            if (scrollToEnd) T.AppendText(text);
            else
            {
                int start = T.SelectionStart, length = T.SelectionLength;
                T.Text += text;
                T.Select(start, length);
            }
        }

        protected internal override Size GetPreferredSize() => new Size(200, 80);
    }

    public class ProgressBar : Control
    {
        public ProgressBar() : base(new SWF.ProgressBar { Minimum = 0, Maximum = 100 }) { }

        SWF.ProgressBar P => (SWF.ProgressBar)NativeControl;

        public int Value
        {
            get => P.Value;
            set => P.Value = Math.Max(P.Minimum, Math.Min(P.Maximum, value));
        }

        public int MaxValue
        {
            get => P.Maximum;
            set => P.Maximum = Math.Max(P.Minimum, value);
        }

        protected internal override Size GetPreferredSize() => new Size(100, 20);
    }

    /// <summary>Known to CSettings (saves its Value).</summary>
    public class NumericStepper : Control
    {
        public NumericStepper() : base(new SWF.NumericUpDown()) { }

        public double Value
        {
            get => (double)((SWF.NumericUpDown)NativeControl).Value;
            // Values outside 0 to 100, the NumericUpDown defaults, throw
            // ArgumentOutOfRangeException in this stub, unlike Eto, whose stepper has no such
            // bound by default.
            set => ((SWF.NumericUpDown)NativeControl).Value = (decimal)value;
        }
    }
}
