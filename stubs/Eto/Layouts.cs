// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>A container with one Content control and a Padding around it.</summary>
    public class Panel : Container
    {
        Control content;
        Padding padding;

        /// <summary>
        /// Only subclasses can create a Panel here, each from its own native control; Eto's Panel
        /// has a public parameterless constructor, so it can be used directly.
        /// </summary>
        protected Panel(SWF.Control native) : base(native) { }

        public Control Content
        {
            get => content;
            set
            {
                if (content == value) return;
                if (content != null) Orphan(content);
                content = value;
                Adopt(value);
                RequestLayout();
            }
        }

        public Padding Padding
        {
            get => padding;
            set { padding = value; RequestLayout(); }
        }

        internal override IEnumerable<Control> LogicalChildren
        {
            get { if (content != null && content.Parent == this) yield return content; }
        }

        internal override void Release(Control child)
        {
            if (child == content) content = null;
            base.Release(child);
        }

        /// <summary>The part of the native control the content may use (before Padding).</summary>
        internal virtual SD.Rectangle ContentArea => NativeControl.ClientRectangle;

        /// <summary>Room the native control needs around its content area (frame, caption).</summary>
        internal virtual Size Chrome => new Size(0, 0);

        internal override void ArrangeChildren()
        {
            if (content == null || content.Parent != this) return;
            var a = ContentArea;
            Place(content, new SD.Rectangle(a.X + padding.Left, a.Y + padding.Top, a.Width - padding.Horizontal, a.Height - padding.Vertical));
        }

        internal override Size Measure(int maxWidth)
        {
            var chrome = Chrome;
            var inner = new Size(0, 0);
            if (content != null && content.Visible && content.Parent == this)
                inner = content.MeasureWithUser(Sub(maxWidth, chrome.Width + padding.Horizontal));
            return new Size(inner.Width + chrome.Width + padding.Horizontal, inner.Height + chrome.Height + padding.Vertical);
        }

        internal static int Sub(int maxWidth, int minus) => maxWidth >= int.MaxValue / 2 ? maxWidth : Math.Max(0, maxWidth - minus);
    }

    public class GroupBox : Panel
    {
        public GroupBox() : base(new SWF.GroupBox()) { }

        public string Text
        {
            get => NativeControl.Text;
            set { NativeControl.Text = value ?? string.Empty; RequestLayout(); }
        }

        internal override SD.Rectangle ContentArea => NativeControl.DisplayRectangle;

        internal override Size Chrome
        {
            get
            {
                var d = NativeControl.DisplayRectangle;
                var s = NativeControl.Size;
                return new Size(Math.Max(6, s.Width - d.Width), Math.Max(NativeControl.Font.Height + 6, s.Height - d.Height));
            }
        }

        internal override Size Measure(int maxWidth)
        {
            var m = base.Measure(maxWidth);
            // the caption must fit as well
            return new Size(Math.Max(m.Width, TextMeasure.Of(Text, NativeControl.Font).Width + 20), m.Height);
        }
    }

    /// <summary>Known to ControlHelper (left out of the keys when translating).</summary>
    public class TabPage : Panel
    {
        /// <summary>
        /// This TabPage has no Text, so a page carries no title of its own; Eto's TabPage has Text
        /// (and Image) for its tab.
        /// </summary>
        public TabPage() : base(new SWF.TabPage()) { }
    }

    // ------------------------------------------------------------------ StackLayout

    /// <summary>An entry of a StackLayout: a control (none = empty room that expands), whether it takes the free room, its alignment.</summary>
    public class StackLayoutItem
    {
        public Control Control { get; set; }
        public bool Expand { get; set; }
        public HorizontalAlignment? HorizontalAlignment { get; set; }
        public VerticalAlignment? VerticalAlignment { get; set; }

        public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem { Control = control };
    }

    /// <summary>Items of a layout: every change lays the layout out again; Prepare completes an item as it is put in.</summary>
    public abstract class LayoutItemCollection<T> : Collection<T>
    {
        internal abstract void Sync();
        internal virtual T Prepare(T item) => item;

        protected override void InsertItem(int index, T item) { base.InsertItem(index, Prepare(item)); Sync(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Sync(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, Prepare(item)); Sync(); }
        protected override void ClearItems() { base.ClearItems(); Sync(); }
    }

    public class StackLayoutItemCollection : LayoutItemCollection<StackLayoutItem>
    {
        readonly StackLayout owner;
        internal StackLayoutItemCollection(StackLayout owner) { this.owner = owner; }

        internal override void Sync() => owner.Sync();
    }

    /// <summary>Base of the layouts: keeps Parent and native children in line with the controls it lays out.</summary>
    public abstract class Layout : Container
    {
        readonly List<Control> adopted = new List<Control>();

        protected Layout() : base(new SWF.Panel()) { }

        /// <summary>The controls the layout holds (visible or not).</summary>
        internal abstract IEnumerable<Control> LayoutControls { get; }

        internal override IEnumerable<Control> LogicalChildren => LayoutControls.Where(c => c.Parent == this);

        /// <summary>Brings Parent and native children in line with the controls, then lays out again.</summary>
        internal void Sync()
        {
            var wanted = LayoutControls.ToList();
            foreach (var c in adopted.ToList())
                if (!wanted.Contains(c)) { Orphan(c); adopted.Remove(c); }
            foreach (var c in wanted)
                if (c.Parent != this || !adopted.Contains(c)) { Adopt(c); if (!adopted.Contains(c)) adopted.Add(c); }
            RequestLayout();
        }

        internal override void Release(Control child)
        {
            adopted.Remove(child);
            base.Release(child);
        }
    }

    /// <summary>Controls one after the other, top to bottom or left to right.</summary>
    public class StackLayout : Layout
    {
        Padding padding;
        int spacing;
        Orientation orientation = Orientation.Vertical;
        HorizontalAlignment hAlign = HorizontalAlignment.Left;
        VerticalAlignment vAlign = VerticalAlignment.Top;

        public StackLayout()
        {
            Items = new StackLayoutItemCollection(this);
        }

        public StackLayoutItemCollection Items { get; }

        public Orientation Orientation { get => orientation; set { orientation = value; RequestLayout(); } }
        public int Spacing { get => spacing; set { spacing = value; RequestLayout(); } }
        public Padding Padding { get => padding; set { padding = value; RequestLayout(); } }
        public HorizontalAlignment HorizontalContentAlignment { get => hAlign; set { hAlign = value; RequestLayout(); } }
        public VerticalAlignment VerticalContentAlignment { get => vAlign; set { vAlign = value; RequestLayout(); } }

        internal override IEnumerable<Control> LayoutControls => Items.Where(i => i?.Control != null).Select(i => i.Control);

        /// <summary>The items that take part: visible controls of this layout and empty items.</summary>
        List<StackLayoutItem> Active() =>
            Items.Select(i => i ?? new StackLayoutItem { Expand = true })
                 .Select(i => i.Control == null ? new StackLayoutItem { Expand = true } : i)
                 .Where(i => i.Control == null || (i.Control.Visible && i.Control.Parent == this))
                 .ToList();

        internal override Size Measure(int maxWidth) => Compute(maxWidth, 0, false);

        internal override void ArrangeChildren()
        {
            var r = NativeControl.ClientRectangle;
            Compute(r.Width, r.Height, true);
        }

        /// <summary>Measures (apply = false) or places the items within width/height.</summary>
        Size Compute(int width, int height, bool apply)
        {
            var items = Active();
            bool unbounded = width >= int.MaxValue / 2;
            int innerW = unbounded ? width : Math.Max(0, width - padding.Horizontal);
            int innerH = Math.Max(0, height - padding.Vertical);
            int gaps = Math.Max(0, items.Count - 1) * spacing;
            int expandCount = items.Count(i => i.Expand);

            if (orientation == Orientation.Vertical)
            {
                var sizes = items.Select(i => i.Control == null ? new Size(0, 0) : i.Control.MeasureWithUser(innerW)).ToList();
                int fixedH = 0;
                for (int k = 0; k < items.Count; k++) if (!items[k].Expand) fixedH += sizes[k].Height;
                if (!apply)
                {
                    int w = sizes.Count == 0 ? 0 : sizes.Max(s => s.Width);
                    int h = sizes.Sum(s => s.Height) + gaps;
                    return new Size(w + padding.Horizontal, h + padding.Vertical);
                }
                int free = Math.Max(0, innerH - fixedH - gaps);
                int y = padding.Top;
                int share = expandCount > 0 ? free / expandCount : 0;
                for (int k = 0; k < items.Count; k++)
                {
                    var it = items[k];
                    int h = it.Expand ? share : sizes[k].Height;
                    if (it.Control != null)
                    {
                        var align = it.HorizontalAlignment ?? hAlign;
                        int w = align == HorizontalAlignment.Stretch ? innerW : Math.Min(sizes[k].Width, innerW);
                        int x = padding.Left + (align == HorizontalAlignment.Center ? (innerW - w) / 2 : align == HorizontalAlignment.Right ? innerW - w : 0);
                        Place(it.Control, new SD.Rectangle(x, y, w, h));
                    }
                    y += h + spacing;
                }
                return new Size(width, height);
            }
            else
            {
                // widths first: fixed items their own width, expanding items share what is left
                var widths = new int[items.Count];
                int fixedW = 0, expandW = 0;
                for (int k = 0; k < items.Count; k++)
                {
                    if (items[k].Control == null) continue;
                    widths[k] = items[k].Control.MeasureWithUser(int.MaxValue).Width;
                    if (items[k].Expand) expandW += widths[k]; else fixedW += widths[k];
                }
                if (!unbounded)
                {
                    int free = Math.Max(0, innerW - fixedW - gaps);
                    int share = expandCount > 0 ? free / expandCount : 0;
                    // placing: expanding items share the free room; measuring: they keep their own width if it fits
                    if (apply || expandW > free)
                        for (int k = 0; k < items.Count; k++) if (items[k].Expand) widths[k] = share;
                }
                var heights = new int[items.Count];
                for (int k = 0; k < items.Count; k++)
                    if (items[k].Control != null) heights[k] = items[k].Control.MeasureWithUser(widths[k]).Height;
                if (!apply)
                {
                    int w = widths.Sum() + gaps;
                    int h = heights.Length == 0 ? 0 : heights.Max();
                    return new Size(w + padding.Horizontal, h + padding.Vertical);
                }
                int x = padding.Left;
                for (int k = 0; k < items.Count; k++)
                {
                    var it = items[k];
                    if (it.Control != null)
                    {
                        var align = it.VerticalAlignment ?? vAlign;
                        int h = align == VerticalAlignment.Stretch ? innerH : Math.Min(heights[k], innerH);
                        int y = padding.Top + (align == VerticalAlignment.Center ? (innerH - h) / 2 : align == VerticalAlignment.Bottom ? innerH - h : 0);
                        Place(it.Control, new SD.Rectangle(x, y, widths[k], h));
                    }
                    x += widths[k] + spacing;
                }
                return new Size(width, height);
            }
        }
    }

    // ------------------------------------------------------------------ TableLayout

    /// <summary>A cell of a TableLayout; ScaleWidth makes its column share the free width.</summary>
    public class TableCell
    {
        Control control;
        internal TableRow Row;

        public Control Control
        {
            get => control;
            set { control = value; Row?.Owner?.Sync(); }
        }

        public bool ScaleWidth { get; set; }

        public static implicit operator TableCell(Control control) => new TableCell { Control = control };
    }

    public class TableCellCollection : LayoutItemCollection<TableCell>
    {
        readonly TableRow row;
        internal TableCellCollection(TableRow row) { this.row = row; }

        internal override void Sync() => row.Owner?.Sync();

        internal override TableCell Prepare(TableCell item)
        {
            item = item ?? new TableCell { ScaleWidth = true };   // an empty cell takes free width
            item.Row = row;
            return item;
        }
    }

    public class TableRow
    {
        internal TableLayout Owner;
        /// <summary>
        /// ScaleHeight is internal here and only set for a null row put into Rows, so callers
        /// cannot make a given row take the free height; in Eto, TableRow.ScaleHeight is a public
        /// property.
        /// </summary>
        internal bool ScaleHeight;

        public TableRow() { Cells = new TableCellCollection(this); }

        public TableRow(params TableCell[] cells) : this()
        {
            foreach (var c in cells) Cells.Add(c);
        }

        public TableCellCollection Cells { get; }

        public static implicit operator TableRow(Control control) => new TableRow(control);
    }

    public class TableRowCollection : LayoutItemCollection<TableRow>
    {
        readonly TableLayout owner;
        internal TableRowCollection(TableLayout owner) { this.owner = owner; }

        internal override void Sync() => owner.Sync();

        internal override TableRow Prepare(TableRow item)
        {
            item = item ?? new TableRow { ScaleHeight = true };   // an empty row takes free height
            item.Owner = owner;
            return item;
        }
    }

    /// <summary>Controls in rows and columns; cells are filled by their control.</summary>
    public class TableLayout : Layout
    {
        Padding padding;
        Size spacing;

        public TableLayout()
        {
            Rows = new TableRowCollection(this);
        }

        public TableRowCollection Rows { get; }
        public Padding Padding { get => padding; set { padding = value; RequestLayout(); } }
        public Size Spacing { get => spacing; set { spacing = value; RequestLayout(); } }

        internal override IEnumerable<Control> LayoutControls =>
            Rows.SelectMany(r => r.Cells).Where(c => c.Control != null).Select(c => c.Control);

        internal override Size Measure(int maxWidth) => Compute(maxWidth, 0, false);

        internal override void ArrangeChildren()
        {
            var r = NativeControl.ClientRectangle;
            Compute(r.Width, r.Height, true);
        }

        Control Shown(TableCell cell) =>
            cell?.Control != null && cell.Control.Visible && cell.Control.Parent == this ? cell.Control : null;

        Size Compute(int width, int height, bool apply)
        {
            var rows = Rows.ToList();
            int nRows = rows.Count;
            int nCols = rows.Count == 0 ? 0 : rows.Max(r => r.Cells.Count);
            if (nRows == 0 || nCols == 0) return new Size(padding.Horizontal, padding.Vertical);
            bool unbounded = width >= int.MaxValue / 2;

            var colScale = new bool[nCols];
            foreach (var r in rows)
                for (int c = 0; c < r.Cells.Count; c++) if (r.Cells[c].ScaleWidth) colScale[c] = true;
            if (!colScale.Any(b => b)) colScale[nCols - 1] = true;   // by default the last column takes the free width
            var rowScale = rows.Select(r => r.ScaleHeight).ToArray();
            if (!rowScale.Any(b => b)) rowScale[nRows - 1] = true;   // and the last row the free height

            // column widths from the cells' preferred widths
            var colW = new int[nCols];
            foreach (var r in rows)
                for (int c = 0; c < r.Cells.Count; c++)
                {
                    var ctl = Shown(r.Cells[c]);
                    if (ctl != null) colW[c] = Math.Max(colW[c], ctl.MeasureWithUser(int.MaxValue).Width);
                }
            if (!unbounded)
            {
                int avail = width - padding.Horizontal - (nCols - 1) * spacing.Width;
                int fixedW = 0, scaledW = 0, nScaled = 0;
                for (int c = 0; c < nCols; c++) { if (colScale[c]) { nScaled++; scaledW += colW[c]; } else fixedW += colW[c]; }
                int free = Math.Max(0, avail - fixedW);
                // placing: scaled columns share the free width; measuring: they keep their own width if it fits
                if (apply || scaledW > free)
                    for (int c = 0; c < nCols; c++) if (colScale[c]) colW[c] = free / Math.Max(1, nScaled);
            }

            // row heights from the cells measured at their column's width
            var rowH = new int[nRows];
            for (int r = 0; r < nRows; r++)
                for (int c = 0; c < rows[r].Cells.Count; c++)
                {
                    var ctl = Shown(rows[r].Cells[c]);
                    if (ctl != null) rowH[r] = Math.Max(rowH[r], ctl.MeasureWithUser(colW[c]).Height);
                }

            if (!apply)
                return new Size(colW.Sum() + (nCols - 1) * spacing.Width + padding.Horizontal,
                                rowH.Sum() + (nRows - 1) * spacing.Height + padding.Vertical);

            {
                int avail = height - padding.Vertical - (nRows - 1) * spacing.Height;
                int fixedH = 0, nScaled = 0;
                for (int r = 0; r < nRows; r++) { if (rowScale[r]) nScaled++; else fixedH += rowH[r]; }
                int share = Math.Max(0, avail - fixedH) / Math.Max(1, nScaled);
                for (int r = 0; r < nRows; r++) if (rowScale[r]) rowH[r] = share;
            }

            int y = padding.Top;
            for (int r = 0; r < nRows; r++)
            {
                int x = padding.Left;
                for (int c = 0; c < nCols; c++)
                {
                    var ctl = c < rows[r].Cells.Count ? Shown(rows[r].Cells[c]) : null;
                    if (ctl != null) Place(ctl, new SD.Rectangle(x, y, colW[c], rowH[r]));
                    x += colW[c] + spacing.Width;
                }
                y += rowH[r] + spacing.Height;
            }
            return new Size(width, height);
        }
    }
}
