// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>
    /// A text box with a path and a browse button that opens the native open-file, save-file
    /// or folder dialog (FileAction). Its visible part is a horizontal StackLayout {TextBox, Button}.
    /// </summary>
    public class FilePicker : Control
    {
        readonly StackLayout stack;
        readonly TextBox textBox;
        readonly Button button;

        public FilePicker() : base(new SWF.Panel())
        {
            textBox = new TextBox();
            button = new Button { Text = "Browse..." };
            stack = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                VerticalContentAlignment = VerticalAlignment.Center,
                Items = { new StackLayoutItem { Control = textBox, Expand = true }, button },
            };
            stack.NativeControl.Dock = SWF.DockStyle.Fill;
            NativeControl.Controls.Add(stack.NativeControl);

            textBox.TextChanged += (s, e) => FilePathChanged?.Invoke(this, EventArgs.Empty);
            textBox.NativeControl.Leave += (s, e) => OnLostFocus(EventArgs.Empty);
            button.Click += (s, e) => Browse();
        }

        public FileAction FileAction { get; set; }

        public Collection<FileFilter> Filters { get; } = new Collection<FileFilter>();

        public string FilePath
        {
            get => textBox.Text;
            set => textBox.Text = value ?? string.Empty;
        }

        public event EventHandler<EventArgs> FilePathChanged;

        /// <summary>The controls shown: one StackLayout holding the text box and the browse button.</summary>
        public IEnumerable<Control> VisualControls => new[] { stack };

        protected internal override Size GetPreferredSize()
        {
            var t = textBox.MeasureWithUser(int.MaxValue);
            var b = button.MeasureWithUser(int.MaxValue);
            return new Size(200 + 4 + b.Width, Math.Max(t.Height, b.Height));
        }

        void Browse()
        {
            var owner = (SWF.IWin32Window)ParentWindow?.NativeForm ?? SWF.Form.ActiveForm;
            string path = FilePath;
            if (FileAction == FileAction.SelectFolder)
            {
                using (var dlg = new SWF.FolderBrowserDialog())
                {
                    if (Directory.Exists(path)) dlg.SelectedPath = path;
                    if (dlg.ShowDialog(owner) == SWF.DialogResult.OK) FilePath = dlg.SelectedPath;
                }
                return;
            }
            using (SWF.FileDialog dlg = FileAction == FileAction.SaveFile ? (SWF.FileDialog)new SWF.SaveFileDialog() : new SWF.OpenFileDialog())
            {
                if (Filters.Count > 0) dlg.Filter = FileFilter.Join(Filters);
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        var dir = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) dlg.InitialDirectory = dir;
                        if (!Directory.Exists(path)) dlg.FileName = Path.GetFileName(path);
                    }
                    catch (ArgumentException) { }
                }
                if (dlg.ShowDialog(owner) == SWF.DialogResult.OK) FilePath = dlg.FileName;
            }
        }
    }
}
