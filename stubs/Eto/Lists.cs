// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    public interface IListItem
    {
        string Text { get; set; }
        string Key { get; }
    }

    /// <summary>An entry of a drop down or list box: a shown Text and a Key (the Text when none is given).</summary>
    public class ListItem : IListItem
    {
        string key;
        public string Text { get; set; }
        public string Key { get => key ?? Text; set => key = value; }
        public override string ToString() => Text;
    }

    /// <summary>The items of a list control; every change is mirrored in the native list.</summary>
    public class ListItemCollection : Collection<IListItem>
    {
        internal IList Native;   // the Windows Forms list holding the same items

        public void Add(string text) => Add(new ListItem { Text = text });
        public void Add(string text, string key) => Add(new ListItem { Text = text, Key = key });

        public void AddRange(IEnumerable<IListItem> items)
        {
            foreach (var item in items.ToList()) Add(item);
        }

        protected override void InsertItem(int index, IListItem item)
        {
            base.InsertItem(index, item);
            Native?.Insert(index, item);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Native?.RemoveAt(index);
        }

        protected override void SetItem(int index, IListItem item)
        {
            base.SetItem(index, item);
            if (Native != null) Native[index] = item;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Native?.Clear();
        }
    }

    /// <summary>Common part of DropDown, ComboBox and ListBox.</summary>
    public abstract class ListControl : Control
    {
        internal ListControl(SWF.ListControl native, IList nativeItems, Action<EventHandler> hookSelectedIndexChanged) : base(native)
        {
            Items = new ListItemCollection { Native = nativeItems };
            hookSelectedIndexChanged((s, e) =>
            {
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                SelectedValueChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        SWF.ListControl L => (SWF.ListControl)NativeControl;

        public ListItemCollection Items { get; }

        public int SelectedIndex
        {
            get => L.SelectedIndex;
            set => L.SelectedIndex = value < Items.Count ? value : -1;
        }

        /// <summary>Key of the selected item; setting picks the item with that key (none if no item has it).</summary>
        public string SelectedKey
        {
            get => SelectedIndex >= 0 ? Items[SelectedIndex].Key : null;
            set
            {
                int index = -1;
                for (int i = 0; i < Items.Count; i++)
                    if (Items[i].Key == value) { index = i; break; }
                SelectedIndex = index;
            }
        }

        /// <summary>The selected item (its ToString() is its text).</summary>
        public object SelectedValue => SelectedIndex >= 0 ? Items[SelectedIndex] : null;

        public event EventHandler<EventArgs> SelectedIndexChanged;
        public event EventHandler<EventArgs> SelectedValueChanged;

        /// <summary>Width of the widest item.</summary>
        internal int WidestItem()
        {
            int w = 0;
            foreach (var item in Items) w = Math.Max(w, TextMeasure.Of(item?.Text, NativeControl.Font).Width);
            return w;
        }
    }

    /// <summary>A list to pick one entry from (no typing).</summary>
    public class DropDown : ListControl
    {
        public DropDown() : this(SWF.ComboBoxStyle.DropDownList) { }

        internal DropDown(SWF.ComboBoxStyle style) : this(new SWF.ComboBox { DropDownStyle = style, IntegralHeight = false }) { }

        DropDown(SWF.ComboBox native) : base(native, native.Items, h => native.SelectedIndexChanged += h) { }

        protected internal override Size GetPreferredSize()
        {
            var c = (SWF.ComboBox)NativeControl;
            return new Size(Math.Max(80, WidestItem() + 30), c.PreferredHeight + 2);
        }
    }

    /// <summary>A drop down whose text can also be typed.</summary>
    public class ComboBox : DropDown
    {
        public ComboBox() : base(SWF.ComboBoxStyle.DropDown) { }

        public string Text
        {
            get => NativeControl.Text;
            set => NativeControl.Text = value ?? string.Empty;
        }
    }

    public class ListBox : ListControl
    {
        public ListBox() : this(new SWF.ListBox { IntegralHeight = false }) { }

        ListBox(SWF.ListBox native) : base(native, native.Items, h => native.SelectedIndexChanged += h) { }

        protected internal override Size GetPreferredSize() => new Size(Math.Max(120, WidestItem() + 24), 100);
    }
}
