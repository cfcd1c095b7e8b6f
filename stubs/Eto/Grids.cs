// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SD = System.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    // ---------------------------------------------------------------- bindings

    /// <summary>Reads (and optionally writes) a value of one data item (a grid row).</summary>
    public interface IIndirectBinding<T>
    {
        T GetValue(object dataItem);
        void SetValue(object dataItem, T value);
    }

    /// <summary>Binding made of a getter and an optional setter for items of type TItem.</summary>
    public class DelegateBinding<TItem, TValue> : IIndirectBinding<TValue>
    {
        readonly Func<TItem, TValue> getter;
        readonly Action<TItem, TValue> setter;

        public DelegateBinding(Func<TItem, TValue> getter, Action<TItem, TValue> setter = null)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public bool CanSet => setter != null;

        public TValue GetValue(object dataItem) => dataItem is TItem t && getter != null ? getter(t) : default(TValue);

        public void SetValue(object dataItem, TValue value)
        {
            if (setter != null && dataItem is TItem t)
                setter(t, value);
        }
    }

    /// <summary>
    /// Binding.Property here takes a plain getter and builds a binding with no setter, so SetValue
    /// on it does nothing; Eto's Binding.Property takes an expression naming a property and can
    /// write that property back as well.
    /// </summary>
    public static class Binding
    {
        /// <summary>Read-only binding from a getter.</summary>
        public static DelegateBinding<T, TValue> Property<T, TValue>(Func<T, TValue> getter)
            => new DelegateBinding<T, TValue>(getter);

        /// <summary>Binding from a getter and a setter.</summary>
        public static DelegateBinding<T, TValue> Delegate<T, TValue>(Func<T, TValue> getter, Action<T, TValue> setter = null)
            => new DelegateBinding<T, TValue>(getter, setter);
    }

    // ---------------------------------------------------------------- items

    /// <summary>A grid row holding a few values that bindings read and write.</summary>
    public class GridItem
    {
        public GridItem(params object[] values) { Values = values ?? new object[0]; }

        public object[] Values { get; set; }

        public object GetValue(int index) => Values != null && index >= 0 && index < Values.Length ? Values[index] : null;
    }

    /// <summary>A tree grid row: values plus children.</summary>
    public class TreeGridItem : GridItem
    {
        bool? expandable;

        public TreeGridItem(params object[] values) : base(values)
        {
            Children = new TreeGridItemCollection(this);
        }

        public TreeGridItemCollection Children { get; }
        public TreeGridItem Parent { get; internal set; }
        public bool Expanded { get; set; }
        public bool Expandable { get => expandable ?? Children.Count > 0; set => expandable = value; }
        public int Count => Children.Count;
    }

    public class TreeGridItemCollection : Collection<TreeGridItem>
    {
        readonly TreeGridItem owner;

        public TreeGridItemCollection() { }
        internal TreeGridItemCollection(TreeGridItem owner) { this.owner = owner; }

        protected override void InsertItem(int index, TreeGridItem item)
        {
            base.InsertItem(index, item);
            if (item != null) item.Parent = owner;
        }

        protected override void SetItem(int index, TreeGridItem item)
        {
            base.SetItem(index, item);
            if (item != null) item.Parent = owner;
        }
    }

    // ---------------------------------------------------------------- cells and columns

    public abstract class Cell
    {
        internal abstract object GetCellValue(object item);
    }

    public class TextBoxCell : Cell
    {
        public IIndirectBinding<string> Binding { get; set; }
        internal override object GetCellValue(object item) => Binding?.GetValue(item);
    }

    public class CheckBoxCell : Cell
    {
        public IIndirectBinding<bool?> Binding { get; set; }
        internal override object GetCellValue(object item) => Binding?.GetValue(item);
    }

    public class GridColumn
    {
        string headerText = string.Empty;
        bool editable;
        int width = -1;

        public string ID { get; set; }
        public Cell DataCell { get; set; }
        public bool Sortable { get; set; }
        internal SWF.DataGridViewColumn Native { get; private set; }
        internal Grid Owner { get; private set; }

        public string HeaderText
        {
            get => headerText;
            set { headerText = value ?? string.Empty; if (Native != null) Native.HeaderText = headerText; }
        }

        public bool Editable
        {
            get => editable;
            set { editable = value; if (Native != null) Native.ReadOnly = Owner.NativeReadOnly(this); }
        }

        public int Width
        {
            get => Native != null ? Native.Width : width;
            set
            {
                width = value;
                if (Native != null && value >= 0)
                {
                    Native.AutoSizeMode = SWF.DataGridViewAutoSizeColumnMode.None;
                    Native.Width = Math.Max(value, Native.MinimumWidth);
                }
            }
        }

        internal SWF.DataGridViewColumn Attach(Grid owner)
        {
            Owner = owner;
            SWF.DataGridViewColumn c;
            if (DataCell is CheckBoxCell)
                c = new SWF.DataGridViewCheckBoxColumn { ThreeState = true };
            else
                c = new SWF.DataGridViewTextBoxColumn();
            c.Name = ID ?? string.Empty;
            c.HeaderText = headerText;
            c.SortMode = SWF.DataGridViewColumnSortMode.NotSortable;
            c.Tag = this;
            if (width >= 0)
            {
                c.AutoSizeMode = SWF.DataGridViewAutoSizeColumnMode.None;
                c.Width = width;
            }
            else if (DataCell is CheckBoxCell)
            {
                c.AutoSizeMode = SWF.DataGridViewAutoSizeColumnMode.None;
                c.Width = 24;
            }
            else
                c.AutoSizeMode = SWF.DataGridViewAutoSizeColumnMode.Fill;
            Native = c;
            c.ReadOnly = owner.NativeReadOnly(this);
            return c;
        }

        internal void Detach()
        {
            if (Native != null) width = Native.Width;
            Native = null;
            Owner = null;
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly Grid owner;
        internal GridColumnCollection(Grid owner) { this.owner = owner; }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            owner.Dgv.Columns.Insert(index, item.Attach(owner));
        }

        protected override void RemoveItem(int index)
        {
            var c = this[index];
            base.RemoveItem(index);
            if (c.Native != null) owner.Dgv.Columns.Remove(c.Native);
            c.Detach();
        }

        protected override void SetItem(int index, GridColumn item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var c in this) c.Detach();
            base.ClearItems();
            owner.Dgv.Columns.Clear();
        }
    }

    // ---------------------------------------------------------------- event args / hit result

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewCellEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public class GridCellMouseEventArgs : MouseEventArgs
    {
        public GridCellMouseEventArgs(GridColumn gridColumn, object item, MouseButtons buttons, Eto.Drawing.PointF location)
            : base(buttons, location)
        {
            GridColumn = gridColumn; Item = item;
        }
        public GridColumn GridColumn { get; }
        public object Item { get; }
    }

    public class TreeGridViewItemEventArgs : EventArgs
    {
        public TreeGridViewItemEventArgs(TreeGridItem item) { Item = item; }
        public TreeGridItem Item { get; }
    }

    /// <summary>What lies under a point of a grid (GetCellAt).</summary>
    public class GridCell
    {
        internal GridCell(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }

    // ---------------------------------------------------------------- native grid

    /// <summary>DataGridView with hooks for the key and mouse handling the tree grid needs.</summary>
    internal class NativeGrid : SWF.DataGridView
    {
        internal Func<SWF.Keys, bool> KeyHook;
        internal Func<SWF.MouseEventArgs, bool> MouseDownHook;
        internal bool EnterAsKeyDown;

        protected override bool ProcessDataGridViewKey(SWF.KeyEventArgs e)
        {
            if (e.Handled) return true;   // the program's KeyDown handler took it
            if (KeyHook != null && !IsCurrentCellInEditMode && KeyHook(e.KeyData)) return true;
            return base.ProcessDataGridViewKey(e);
        }

        protected override bool ProcessDialogKey(SWF.Keys keyData)
        {
            if (EnterAsKeyDown && (keyData & SWF.Keys.KeyCode) == SWF.Keys.Enter && !IsCurrentCellInEditMode)
            {
                // let KeyDown handlers see Enter, then swallow it (no move to the next row)
                OnKeyDown(new SWF.KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnMouseDown(SWF.MouseEventArgs e)
        {
            if (MouseDownHook != null && MouseDownHook(e)) return;
            base.OnMouseDown(e);
        }
    }

    // ---------------------------------------------------------------- Grid base

    public abstract class Grid : Control
    {
        internal readonly NativeGrid Dgv;
        internal bool Loading;

        internal Grid() : base(new NativeGrid())
        {
            Dgv = (NativeGrid)NativeControl;
            Dgv.AutoGenerateColumns = false;
            Dgv.AllowUserToAddRows = false;
            Dgv.AllowUserToDeleteRows = false;
            Dgv.AllowUserToResizeRows = false;
            Dgv.AllowUserToOrderColumns = false;
            Dgv.RowHeadersVisible = false;
            Dgv.SelectionMode = SWF.DataGridViewSelectionMode.FullRowSelect;
            Dgv.MultiSelect = false;
            Dgv.BackgroundColor = SD.SystemColors.Window;
            Dgv.BorderStyle = SWF.BorderStyle.FixedSingle;
            Dgv.ColumnHeadersHeightSizeMode = SWF.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            Columns = new GridColumnCollection(this);
            Dgv.SelectionChanged += (s, e) =>
            {
                if (!Loading) SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public GridColumnCollection Columns { get; }

        public bool ShowHeader
        {
            get => Dgv.ColumnHeadersVisible;
            set => Dgv.ColumnHeadersVisible = value;
        }

        public event EventHandler<EventArgs> SelectionChanged;
        /// <summary>Raised after the user changed a cell and the binding's setter ran.</summary>
        public event EventHandler<GridViewCellEventArgs> CellEdited;

        internal abstract int ItemCount { get; }
        internal abstract object ItemAt(int row);
        internal virtual bool NativeReadOnly(GridColumn c) => !c.Editable;

        internal GridColumn ColumnAt(int index)
            => index >= 0 && index < Dgv.Columns.Count ? Dgv.Columns[index].Tag as GridColumn : null;

        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The column and row are dropped, so handlers get only the item; Eto's
        /// GridViewCellEventArgs also carry the GridColumn, the row index and the column index.
        /// </summary>
        internal void RaiseCellEdited(GridColumn column, int row, object item)
            => CellEdited?.Invoke(this, new GridViewCellEventArgs(item));

        /// <summary>Index of the selected row, -1 if none. Setting an index outside the rows clears the selection.</summary>
        public int SelectedRow
        {
            get
            {
                if (Dgv.SelectedRows.Count > 0) return Dgv.SelectedRows[0].Index;
                return -1;
            }
            set => SelectRow(value);
        }

        internal void SelectRow(int row)
        {
            try
            {
                if (row >= 0 && row < Dgv.Rows.Count)
                {
                    int col = -1;
                    for (int i = 0; i < Dgv.Columns.Count; i++)
                        if (Dgv.Columns[i].Visible) { col = i; break; }
                    if (col >= 0) Dgv.CurrentCell = Dgv.Rows[row].Cells[col];
                    if (!Dgv.Rows[row].Selected)
                    {
                        Dgv.ClearSelection();
                        Dgv.Rows[row].Selected = true;
                    }
                }
                else
                {
                    Dgv.ClearSelection();
                    Dgv.CurrentCell = null;
                }
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>The cell under a point given in the grid's coordinates (Column null outside cells).</summary>
        public GridCell GetCellAt(Eto.Drawing.PointF location)
        {
            // Only the column is reported, and it is null when the point is outside a data row;
            // Eto's GridCell also tells the row and the item under the point.
            var hit = Dgv.HitTest((int)location.X, (int)location.Y);
            if (hit.Type == SWF.DataGridViewHitTestType.Cell && hit.RowIndex >= 0 && hit.RowIndex < ItemCount)
                return new GridCell(ColumnAt(hit.ColumnIndex));
            return new GridCell(null);
        }

        protected internal override Eto.Drawing.Size GetPreferredSize()
            => new Eto.Drawing.Size(UserSize.Width >= 0 ? UserSize.Width : 200, UserSize.Height >= 0 ? UserSize.Height : 120);

        internal void EndNativeEdit()
        {
            if (!Dgv.IsCurrentCellInEditMode) return;
            try { if (!Dgv.EndEdit()) Dgv.CancelEdit(); }
            catch (Exception) { try { Dgv.CancelEdit(); } catch (Exception) { } }
        }
    }

    // ---------------------------------------------------------------- GridView

    /// <summary>Flat grid: one row per item of DataStore, cells from the column bindings.</summary>
    public class GridView : Grid
    {
        IEnumerable<object> dataStore;
        List<object> items = new List<object>();

        public GridView()
        {
            Dgv.EditMode = SWF.DataGridViewEditMode.EditOnKeystrokeOrF2;
            Dgv.CellEndEdit += (s, e) => CommitCell(e.RowIndex, e.ColumnIndex, true);
            Dgv.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (Dgv.IsCurrentCellDirty && Dgv.CurrentCell is SWF.DataGridViewCheckBoxCell)
                    Dgv.CommitEdit(SWF.DataGridViewDataErrorContexts.Commit);
            };
            Dgv.CellValueChanged += (s, e) =>
            {
                if (!Loading && e.RowIndex >= 0 && ColumnAt(e.ColumnIndex)?.DataCell is CheckBoxCell)
                    CommitCell(e.RowIndex, e.ColumnIndex, false);
            };
            Dgv.DataError += (s, e) => { e.ThrowException = false; };
        }

        /// <summary>The items shown; assigning (again) re-reads all rows.</summary>
        public IEnumerable<object> DataStore
        {
            get => dataStore;
            set { dataStore = value; ReloadData(); }
        }

        public object SelectedItem
        {
            get { int r = SelectedRow; return r >= 0 && r < items.Count ? items[r] : null; }
            set => SelectRow(value == null ? -1 : items.IndexOf(value));
        }

        internal override int ItemCount => items.Count;
        internal override object ItemAt(int row) => row >= 0 && row < items.Count ? items[row] : null;

        public void ReloadData()
        {
            EndNativeEdit();
            // The store is copied into a list once, so later additions or removals in an
            // observable collection show only after DataStore is assigned again or ReloadData
            // runs; Eto's GridView follows INotifyCollectionChanged stores by itself.
            items = dataStore?.ToList() ?? new List<object>();
            Loading = true;
            try
            {
                Dgv.Rows.Clear();
                foreach (var item in items)
                    Dgv.Rows.Add(RowValues(item));
            }
            finally { Loading = false; }
            // SelectionChanged events were held back while the rows were rebuilt: raise one now
            RaiseSelectionChanged();
        }

        object[] RowValues(object item)
        {
            var values = new object[Dgv.Columns.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = CellValue(ColumnAt(i), item);
            return values;
        }

        static object CellValue(GridColumn col, object item)
        {
            if (col?.DataCell is CheckBoxCell cb)
            {
                bool? v = cb.Binding?.GetValue(item);
                return v == null ? SWF.CheckState.Indeterminate : v.Value ? SWF.CheckState.Checked : SWF.CheckState.Unchecked;
            }
            return col?.DataCell?.GetCellValue(item);
        }

        void RefreshRow(int row, object item)
        {
            if (row < 0 || row >= items.Count || row >= Dgv.Rows.Count || !ReferenceEquals(items[row], item)) return;
            if (Dgv.IsCurrentCellInEditMode && Dgv.CurrentCell?.RowIndex == row) return;
            Loading = true;
            try
            {
                var values = RowValues(item);
                for (int i = 0; i < values.Length; i++)
                {
                    var cell = Dgv.Rows[row].Cells[i];
                    if (!Equals(cell.Value, values[i])) cell.Value = values[i];
                }
            }
            finally { Loading = false; }
        }

        void CommitCell(int row, int column, bool fromEdit)
        {
            if (Loading || row < 0 || row >= items.Count || row >= Dgv.Rows.Count) return;
            var col = ColumnAt(column);
            if (col == null || !col.Editable) return;
            var item = items[row];
            var value = Dgv.Rows[row].Cells[column].Value;
            if (col.DataCell is TextBoxCell tb)
            {
                if (tb.Binding == null) return;
                tb.Binding.SetValue(item, value?.ToString() ?? string.Empty);
            }
            else if (col.DataCell is CheckBoxCell cb)
            {
                if (cb.Binding == null) return;
                bool? v;
                if (value is SWF.CheckState cs) v = cs == SWF.CheckState.Indeterminate ? (bool?)null : cs == SWF.CheckState.Checked;
                else if (value is bool b) v = b;
                else v = null;
                cb.Binding.SetValue(item, v);
            }
            else return;
            RaiseCellEdited(col, row, item);
            // show what the setter and the CellEdited handlers made of the row
            if (fromEdit && Dgv.IsHandleCreated)
                Dgv.BeginInvoke(new Action(() => RefreshRow(row, item)));
            else
                RefreshRow(row, item);
        }
    }

    // ---------------------------------------------------------------- TreeGridView

    /// <summary>
    /// Tree grid: the expanded part of the tree shown as flat rows, indented, with a +/- box in the first
    /// text column. Cells are painted from the bindings on each paint, so ReloadData/ReloadItem only repaint
    /// (or rebuild the row list when the expansion changed). Check boxes are toggled by a click or Space in the
    /// program, which calls the binding's setter; no native edit is involved.
    /// </summary>
    public class TreeGridView : Grid
    {
        const int Indent = 16, Glyph = 9, Pad = 3;

        TreeGridItemCollection dataStore;
        List<TreeGridItem> flat = new List<TreeGridItem>();
        List<int> levels = new List<int>();

        public TreeGridView()
        {
            Dgv.CellBorderStyle = SWF.DataGridViewCellBorderStyle.None;
            Dgv.EditMode = SWF.DataGridViewEditMode.EditProgrammatically;
            Dgv.StandardTab = true;
            Dgv.EnterAsKeyDown = true;
            Dgv.KeyHook = OnNativeKey;
            Dgv.MouseDownHook = OnNativeMouseDown;
            Dgv.CellPainting += OnCellPainting;
            Dgv.MouseDoubleClick += OnNativeDoubleClick;
            Dgv.DataError += (s, e) => { e.ThrowException = false; };
        }

        /// <summary>The top-level items; assigning re-reads the whole tree.</summary>
        public TreeGridItemCollection DataStore
        {
            get => dataStore;
            set { dataStore = value; Sync(true); }
        }

        public TreeGridItem SelectedItem
        {
            get { int r = SelectedRow; return r >= 0 && r < flat.Count ? flat[r] : null; }
            set => SelectRow(value == null ? -1 : flat.IndexOf(value));
        }

        public event EventHandler<GridCellMouseEventArgs> CellDoubleClick;
        public event EventHandler<TreeGridViewItemEventArgs> Expanded;
        public event EventHandler<TreeGridViewItemEventArgs> Collapsed;

        internal override int ItemCount => flat.Count;
        internal override object ItemAt(int row) => row >= 0 && row < flat.Count ? flat[row] : null;
        // all cells are painted and toggled here, the native grid never edits
        internal override bool NativeReadOnly(GridColumn c) => true;

        /// <summary>Re-reads the whole tree (values and expansion).</summary>
        public void ReloadData() => Sync(false);

        /// <summary>Re-reads an item (its value, its expansion and its children).</summary>
        public void ReloadItem(TreeGridItem item) => ReloadItem(item, true);

        /// <summary>
        /// Both arguments are ignored and the whole tree is flattened and compared again; Eto's
        /// ReloadItem refreshes only the given item, and its children when reloadChildren is true.
        /// </summary>
        public void ReloadItem(TreeGridItem item, bool reloadChildren) => Sync(false);

        GridColumn TreeColumn
        {
            get
            {
                foreach (var c in Columns)
                    if (c.DataCell is TextBoxCell) return c;
                return null;
            }
        }

        void Flatten(IEnumerable<TreeGridItem> items, int level, List<TreeGridItem> f, List<int> l)
        {
            if (items == null) return;
            foreach (var i in items)
            {
                if (i == null) continue;
                f.Add(i);
                l.Add(level);
                if (i.Expanded && i.Count > 0) Flatten(i.Children, level + 1, f, l);
            }
        }

        /// <summary>
        /// Brings the rows in line with the tree: if the visible items are the same, only repaints;
        /// otherwise rebuilds the rows and keeps the selected item (or its nearest visible parent).
        /// </summary>
        void Sync(bool newStore)
        {
            var f = new List<TreeGridItem>();
            var l = new List<int>();
            Flatten(dataStore, 0, f, l);
            if (!newStore && f.Count == flat.Count && f.SequenceEqual(flat))
            {
                levels = l;
                Dgv.Invalidate();
                return;
            }

            var selected = newStore ? null : SelectedItem;
            int first = -1;
            try { first = Dgv.FirstDisplayedScrollingRowIndex; } catch (Exception) { }

            EndNativeEdit();
            Loading = true;
            try
            {
                flat = f;
                levels = l;
                if (Dgv.Rows.Count > f.Count)
                {
                    if (f.Count == 0) Dgv.Rows.Clear();
                    else
                        while (Dgv.Rows.Count > f.Count) Dgv.Rows.RemoveAt(Dgv.Rows.Count - 1);
                }
                if (Dgv.Rows.Count < f.Count) Dgv.Rows.Add(f.Count - Dgv.Rows.Count);

                if (!newStore)
                {
                    var s = selected;
                    while (s != null && !flat.Contains(s)) s = s.Parent;
                    SelectRow(s == null ? -1 : flat.IndexOf(s));
                    if (first >= 0 && first < Dgv.Rows.Count)
                        try { Dgv.FirstDisplayedScrollingRowIndex = first; } catch (Exception) { }
                }
                else
                    SelectRow(-1);
            }
            finally { Loading = false; }
            Dgv.Invalidate();
            RaiseSelectionChanged();
        }

        void SetExpanded(TreeGridItem item, bool expanded)
        {
            if (item == null || item.Expanded == expanded) return;
            item.Expanded = expanded;
            Sync(false);
            // Only Expanded or Collapsed is raised, after the rows were rebuilt; Eto also raises
            // the cancelable Expanding and Collapsing events before the change, which this stub
            // does not have.
            if (expanded) Expanded?.Invoke(this, new TreeGridViewItemEventArgs(item));
            else Collapsed?.Invoke(this, new TreeGridViewItemEventArgs(item));
        }

        void ToggleCheck(GridColumn col, CheckBoxCell cell, int row)
        {
            var item = flat[row];
            if (cell.Binding == null) return;
            bool? current = cell.Binding.GetValue(item);
            cell.Binding.SetValue(item, current != true);
            Dgv.Invalidate();
            RaiseCellEdited(col, row, item);
        }

        bool OnGlyph(int row, int column, int x)
        {
            if (row < 0 || row >= flat.Count || !flat[row].Expandable) return false;
            int gx = Dgv.GetCellDisplayRectangle(column, row, false).X + Pad + levels[row] * Indent;
            return x >= gx - 3 && x <= gx + Glyph + 3;
        }

        bool OnNativeMouseDown(SWF.MouseEventArgs e)
        {
            if (e.Button != SWF.MouseButtons.Left) return false;
            var hit = Dgv.HitTest(e.X, e.Y);
            if (hit.Type != SWF.DataGridViewHitTestType.Cell || hit.RowIndex < 0 || hit.RowIndex >= flat.Count) return false;
            var col = ColumnAt(hit.ColumnIndex);
            if (col == null) return false;
            int row = hit.RowIndex;
            // Only check boxes in editable columns react to a click here; text cells of an
            // editable column never get an editor, unlike Eto's TreeGridView, which edits them in
            // place.
            if (col.DataCell is CheckBoxCell cb && col.Editable)
            {
                Dgv.Focus();
                SelectRow(row);
                ToggleCheck(col, cb, row);
                return true;
            }
            if (col == TreeColumn && OnGlyph(row, hit.ColumnIndex, e.X))
            {
                var item = flat[row];
                Dgv.Focus();
                SelectRow(row);
                SetExpanded(item, !item.Expanded);
                return true;
            }
            return false;
        }

        void OnNativeDoubleClick(object sender, SWF.MouseEventArgs e)
        {
            var hit = Dgv.HitTest(e.X, e.Y);
            if (hit.Type != SWF.DataGridViewHitTestType.Cell || hit.RowIndex < 0 || hit.RowIndex >= flat.Count) return;
            var col = ColumnAt(hit.ColumnIndex);
            if (col == TreeColumn && OnGlyph(hit.RowIndex, hit.ColumnIndex, e.X)) return;
            CellDoubleClick?.Invoke(this, new GridCellMouseEventArgs(col, flat[hit.RowIndex],
                KeyConv.FromSWF(e.Button), new Eto.Drawing.PointF(e.X, e.Y)));
        }

        /// <summary>Keys the native grid would handle after the KeyDown handlers left them unhandled.</summary>
        bool OnNativeKey(SWF.Keys keyData)
        {
            if ((keyData & SWF.Keys.Modifiers) != SWF.Keys.None) return false;
            var item = SelectedItem;
            switch (keyData & SWF.Keys.KeyCode)
            {
                case SWF.Keys.Left:
                    if (item == null) return true;
                    if (item.Expandable && item.Expanded) SetExpanded(item, false);
                    else if (item.Parent != null && flat.Contains(item.Parent)) SelectRow(flat.IndexOf(item.Parent));
                    return true;
                case SWF.Keys.Right:
                    if (item == null) return true;
                    if (item.Expandable && !item.Expanded) SetExpanded(item, true);
                    else if (item.Expanded && item.Count > 0) SelectRow(flat.IndexOf(item.Children[0]));
                    return true;
                case SWF.Keys.Add:
                    if (item != null && item.Expandable) SetExpanded(item, true);
                    return true;
                case SWF.Keys.Subtract:
                    if (item != null && item.Expandable) SetExpanded(item, false);
                    return true;
                case SWF.Keys.Space:
                case SWF.Keys.Enter:
                    // the program's KeyDown handler toggles the row; nothing native must happen
                    return true;
            }
            return false;
        }

        void OnCellPainting(object sender, SWF.DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var g = e.Graphics;
            var b = e.CellBounds;
            bool selected = (e.State & SWF.DataGridViewElementStates.Selected) != 0;
            var style = e.CellStyle;
            var back = selected ? style.SelectionBackColor : style.BackColor;
            var fore = selected ? style.SelectionForeColor : style.ForeColor;
            using (var brush = new SD.SolidBrush(back.IsEmpty ? SD.SystemColors.Window : back))
                g.FillRectangle(brush, b);
            e.Handled = true;
            if (e.RowIndex >= flat.Count) return;

            var item = flat[e.RowIndex];
            var col = ColumnAt(e.ColumnIndex);
            if (col?.DataCell is CheckBoxCell cb)
            {
                bool? v = cb.Binding?.GetValue(item);
                var r = new SD.Rectangle(b.X + (b.Width - 13) / 2, b.Y + (b.Height - 13) / 2, 13, 13);
                var st = col.Editable ? SWF.ButtonState.Normal : SWF.ButtonState.Inactive;
                if (v == null) SWF.ControlPaint.DrawMixedCheckBox(g, r, st | SWF.ButtonState.Checked);
                else SWF.ControlPaint.DrawCheckBox(g, r, v.Value ? st | SWF.ButtonState.Checked : st);
            }
            else if (col?.DataCell != null)
            {
                string text = col.DataCell.GetCellValue(item)?.ToString() ?? string.Empty;
                int x = b.X + Pad;
                if (col == TreeColumn)
                {
                    x += levels[e.RowIndex] * Indent;
                    if (item.Expandable)
                    {
                        int gy = b.Y + (b.Height - Glyph) / 2;
                        var gr = new SD.Rectangle(x, gy, Glyph - 1, Glyph - 1);
                        g.FillRectangle(SD.Brushes.White, gr);
                        g.DrawRectangle(SD.Pens.Gray, gr);
                        int mid = gy + (Glyph - 1) / 2;
                        g.DrawLine(SD.Pens.Black, x + 2, mid, x + Glyph - 3, mid);
                        if (!item.Expanded)
                            g.DrawLine(SD.Pens.Black, x + (Glyph - 1) / 2, gy + 2, x + (Glyph - 1) / 2, gy + Glyph - 3);
                    }
                    x += Glyph + 5;
                }
                var tr = new SD.Rectangle(x, b.Y, Math.Max(0, b.Right - x - 1), b.Height);
                SWF.TextRenderer.DrawText(g, text, style.Font ?? Dgv.Font, tr, fore.IsEmpty ? SD.SystemColors.WindowText : fore,
                    SWF.TextFormatFlags.Left | SWF.TextFormatFlags.VerticalCenter | SWF.TextFormatFlags.EndEllipsis |
                    SWF.TextFormatFlags.NoPrefix | SWF.TextFormatFlags.SingleLine);
            }
        }
    }
}
