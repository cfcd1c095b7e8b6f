// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    internal static class DialogHelper
    {
        public static SWF.IWin32Window OwnerOf(Control parent) =>
            (SWF.IWin32Window)parent?.ParentWindow?.NativeForm ?? SWF.Form.ActiveForm;

        public static DialogResult FromSWF(SWF.DialogResult r)
        {
            switch (r)
            {
                case SWF.DialogResult.OK: return DialogResult.Ok;
                case SWF.DialogResult.Cancel: return DialogResult.Cancel;
                case SWF.DialogResult.Yes: return DialogResult.Yes;
                case SWF.DialogResult.No: return DialogResult.No;
                case SWF.DialogResult.Abort: return DialogResult.Abort;
                case SWF.DialogResult.Ignore: return DialogResult.Ignore;
                case SWF.DialogResult.Retry: return DialogResult.Retry;
                default: return DialogResult.None;
            }
        }
    }

    public static class MessageBox
    {
        /// <summary>Shows a native message box and returns the button the user chose.</summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxType type, MessageBoxDefaultButton defaultButton)
        {
            SWF.MessageBoxButtons b;
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: b = SWF.MessageBoxButtons.OKCancel; break;
                case MessageBoxButtons.YesNo: b = SWF.MessageBoxButtons.YesNo; break;
                case MessageBoxButtons.YesNoCancel: b = SWF.MessageBoxButtons.YesNoCancel; break;
                default: b = SWF.MessageBoxButtons.OK; break;
            }
            SWF.MessageBoxIcon icon;
            switch (type)
            {
                case MessageBoxType.Warning: icon = SWF.MessageBoxIcon.Warning; break;
                case MessageBoxType.Error: icon = SWF.MessageBoxIcon.Error; break;
                case MessageBoxType.Question: icon = SWF.MessageBoxIcon.Question; break;
                default: icon = SWF.MessageBoxIcon.Information; break;
            }
            // position of the default button among the buttons shown
            int pos = 0;
            switch (defaultButton)
            {
                case MessageBoxDefaultButton.No: pos = 1; break;
                case MessageBoxDefaultButton.Cancel: pos = buttons == MessageBoxButtons.YesNoCancel ? 2 : buttons == MessageBoxButtons.OKCancel ? 1 : 0; break;
            }
            var def = pos == 2 ? SWF.MessageBoxDefaultButton.Button3 : pos == 1 ? SWF.MessageBoxDefaultButton.Button2 : SWF.MessageBoxDefaultButton.Button1;
            var owner = SWF.Form.ActiveForm;
            var r = owner != null
                ? SWF.MessageBox.Show(owner, text, caption, b, icon, def)
                : SWF.MessageBox.Show(text, caption, b, icon, def);
            return DialogHelper.FromSWF(r);
        }
    }

    /// <summary>A file type for file dialogs: a name and its extensions (".ext" or "ext").</summary>
    public class FileFilter
    {
        public FileFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        internal string Name { get; }
        internal string[] Extensions { get; }

        internal string ToSWF()
        {
            var patterns = string.Join(";", Extensions.Select(e => "*" + (e.StartsWith(".") || e.StartsWith("*") ? e.TrimStart('*') : "." + e)));
            return Name + " (" + patterns + ")|" + patterns;
        }

        internal static string Join(IEnumerable<FileFilter> filters) => string.Join("|", filters.Select(f => f.ToSWF()));
    }

    /// <summary>Common part of the native open and save file dialogs.</summary>
    public abstract class FileDialog : Widget
    {
        internal readonly SWF.FileDialog Native;

        internal FileDialog(SWF.FileDialog native) { Native = native; }

        /// <summary>Folder the dialog starts in.</summary>
        public Uri Directory
        {
            get => string.IsNullOrEmpty(Native.InitialDirectory) ? null : new Uri(Native.InitialDirectory);
            set => Native.InitialDirectory = value?.LocalPath;
        }

        public string FileName { get => Native.FileName; set => Native.FileName = value; }

        public DialogResult ShowDialog(Control parent)
        {
            var owner = DialogHelper.OwnerOf(parent);
            return DialogHelper.FromSWF(owner != null ? Native.ShowDialog(owner) : Native.ShowDialog());
        }

        public override void Dispose() => Native.Dispose();
    }

    public class SaveFileDialog : FileDialog
    {
        public SaveFileDialog() : base(new SWF.SaveFileDialog()) { }
    }

    public class OpenFileDialog : FileDialog
    {
        public OpenFileDialog() : base(new SWF.OpenFileDialog()) { }
    }

    /// <summary>A small "About" window: logo, name, version, description, website, developers, copyright.</summary>
    public class AboutDialog : Widget
    {
        public Image Logo { get; set; }
        public string ProgramName { get; set; }
        public string Version { get; set; }
        public string ProgramDescription { get; set; }
        public Uri Website { get; set; }
        public string WebsiteLabel { get; set; }
        public string[] Developers { get; set; }
        public string Copyright { get; set; }

        public DialogResult ShowDialog(Control parent)
        {
            using (var form = new SWF.Form())
            {
                form.Text = "About " + ProgramName;
                form.FormBorderStyle = SWF.FormBorderStyle.FixedDialog;
                form.MaximizeBox = form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = SWF.FormStartPosition.CenterParent;
                form.ClientSize = new SD.Size(420, 360);

                int width = 380, x = 20, y = 16;
                if (Logo?.Native != null)
                {
                    var img = Logo.Native;
                    double scale = Math.Min(1.0, Math.Min(96.0 / img.Width, 96.0 / img.Height));
                    var pic = new SWF.PictureBox
                    {
                        Image = img,
                        SizeMode = SWF.PictureBoxSizeMode.Zoom,
                        Size = new SD.Size((int)(img.Width * scale), (int)(img.Height * scale)),
                    };
                    pic.Location = new SD.Point((form.ClientSize.Width - pic.Width) / 2, y);
                    form.Controls.Add(pic);
                    y += pic.Height + 10;
                }

                SWF.Label AddLabel(string text, SD.Font font)
                {
                    var size = TextMeasure.Of(text, font, width);
                    var l = new SWF.Label
                    {
                        Text = text ?? string.Empty,
                        Font = font,
                        AutoSize = false,
                        UseMnemonic = false,
                        TextAlign = SD.ContentAlignment.TopCenter,
                        Bounds = new SD.Rectangle(x, y, width, size.Height + 4),
                    };
                    form.Controls.Add(l);
                    y += l.Height + 6;
                    return l;
                }

                AddLabel(ProgramName, new SD.Font(form.Font.FontFamily, form.Font.SizeInPoints * 1.6f, SD.FontStyle.Bold));
                AddLabel("Version " + Version, form.Font);
                if (!string.IsNullOrEmpty(ProgramDescription)) AddLabel(ProgramDescription, form.Font);
                if (Website != null)
                {
                    var linkText = string.IsNullOrEmpty(WebsiteLabel) ? Website.ToString() : WebsiteLabel;
                    var linkSize = TextMeasure.Of(linkText, form.Font);
                    var link = new SWF.LinkLabel
                    {
                        Text = linkText,
                        AutoSize = false,
                        UseMnemonic = false,
                        Bounds = new SD.Rectangle(x + (width - linkSize.Width - 8) / 2, y, linkSize.Width + 8, linkSize.Height + 6),
                    };
                    link.LinkClicked += (s, e) =>
                    {
                        try { System.Diagnostics.Process.Start(Website.ToString()); } catch { }
                    };
                    form.Controls.Add(link);
                    y += link.Height + 6;
                }
                if (Developers != null && Developers.Length > 0) AddLabel("Developers: " + string.Join(", ", Developers), form.Font);
                if (!string.IsNullOrEmpty(Copyright)) AddLabel(Copyright, form.Font);

                var ok = new SWF.Button { Text = "OK", DialogResult = SWF.DialogResult.OK, Size = new SD.Size(90, 28) };
                y += 6;
                ok.Location = new SD.Point((form.ClientSize.Width - ok.Width) / 2, y);
                form.Controls.Add(ok);
                form.AcceptButton = form.CancelButton = ok;
                form.ClientSize = new SD.Size(420, y + ok.Height + 16);

                var owner = DialogHelper.OwnerOf(parent);
                var r = owner != null ? form.ShowDialog(owner) : form.ShowDialog();
                return DialogHelper.FromSWF(r);
            }
        }
    }
}
