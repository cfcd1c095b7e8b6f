// Stand-in for Eto.Forms / Eto.Drawing over Windows Forms (own code written from SonoSaver's callers; not Eto's sources).
using System;
using System.Collections.ObjectModel;
using SWF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>An action with a menu text and shortcut; put into a menu it becomes a menu item.</summary>
    public class Command : Widget
    {
        public string MenuText { get; set; }
        public Keys Shortcut { get; set; }

        public event EventHandler<EventArgs> Executed;

        internal void Execute() => Executed?.Invoke(this, EventArgs.Empty);

        public static implicit operator MenuItem(Command command) => new ButtonMenuItem(command);
    }

    /// <summary>An entry of a menu, over a native ToolStripItem.</summary>
    public abstract class MenuItem : Widget
    {
        internal readonly SWF.ToolStripItem Native;

        internal MenuItem(SWF.ToolStripItem native) { Native = native; }

        public virtual string Text
        {
            get => Native.Text;
            set => Native.Text = value ?? string.Empty;
        }
    }

    /// <summary>A menu entry that has entries itself.</summary>
    public interface ISubmenu
    {
        MenuItemCollection Items { get; }
    }

    /// <summary>Menu entries; kept in line with the native entries of their owner.</summary>
    public class MenuItemCollection : Collection<MenuItem>
    {
        readonly SWF.ToolStripItemCollection native;

        internal MenuItemCollection(SWF.ToolStripItemCollection native) { this.native = native; }

        void Resync()
        {
            if (native == null) return;
            native.Clear();
            foreach (var item in this) if (item != null) native.Add(item.Native);
        }

        protected override void InsertItem(int index, MenuItem item) { base.InsertItem(index, item); Resync(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Resync(); }
        protected override void SetItem(int index, MenuItem item) { base.SetItem(index, item); Resync(); }
        protected override void ClearItems() { base.ClearItems(); Resync(); }
    }

    /// <summary>A clickable menu entry, possibly with entries of its own.</summary>
    public class ButtonMenuItem : MenuItem, ISubmenu
    {
        public ButtonMenuItem() : base(new SWF.ToolStripMenuItem())
        {
            Items = new MenuItemCollection(((SWF.ToolStripMenuItem)Native).DropDownItems);
            Native.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public ButtonMenuItem(Command command) : this()
        {
            ID = command.ID;
            Text = command.MenuText;
            if (command.Shortcut != Keys.None)
                ((SWF.ToolStripMenuItem)Native).ShortcutKeys = KeyConv.ToSWF(command.Shortcut);
            Click += (s, e) => command.Execute();
        }

        public MenuItemCollection Items { get; }

        internal event EventHandler<EventArgs> Click;
    }

    /// <summary>A menu entry with a tick.</summary>
    public class CheckMenuItem : MenuItem
    {
        public CheckMenuItem() : base(new SWF.ToolStripMenuItem { CheckOnClick = true })
        {
            ((SWF.ToolStripMenuItem)Native).CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Checked
        {
            get => ((SWF.ToolStripMenuItem)Native).Checked;
            set => ((SWF.ToolStripMenuItem)Native).Checked = value;
        }

        public event EventHandler<EventArgs> CheckedChanged;
    }

    internal class SeparatorMenuItem : MenuItem
    {
        public SeparatorMenuItem() : base(new SWF.ToolStripSeparator()) { }
    }

    /// <summary>
    /// The menu of a window: a File menu (ApplicationMenu: the application items, then Quit)
    /// and a Help menu (the help items, then About), over a native MenuStrip.
    /// </summary>
    public class MenuBar : Widget
    {
        internal readonly SWF.MenuStrip Native = new SWF.MenuStrip();
        bool built;

        public MenuBar()
        {
            Items = new MenuItemCollection(Native.Items);
            ApplicationItems = new MenuItemCollection(null);
            HelpItems = new MenuItemCollection(null);
            ApplicationMenu = new ButtonMenuItem { Text = "&File" };
            HelpMenu = new ButtonMenuItem { Text = "&Help" };
        }

        /// <summary>The top-level menus.</summary>
        public MenuItemCollection Items
        {
            get { if (!built) Build(); return items; }
            private set => items = value;
        }
        MenuItemCollection items;

        public MenuItemCollection ApplicationItems { get; }
        public MenuItemCollection HelpItems { get; }
        public MenuItem QuitItem { get; set; }
        public MenuItem AboutItem { get; set; }
        public ButtonMenuItem ApplicationMenu { get; }
        public ButtonMenuItem HelpMenu { get; }

        /// <summary>Fills the File and Help menus and puts them first and last.</summary>
        internal void Build()
        {
            built = true;
            Fill(ApplicationMenu, ApplicationItems, QuitItem);
            Fill(HelpMenu, HelpItems, AboutItem);
            if (!items.Contains(ApplicationMenu)) items.Insert(0, ApplicationMenu);
            if (!items.Contains(HelpMenu)) items.Add(HelpMenu);
        }

        static void Fill(ButtonMenuItem menu, MenuItemCollection entries, MenuItem last)
        {
            menu.Items.Clear();
            foreach (var e in entries) menu.Items.Add(e);
            if (last != null)
            {
                if (menu.Items.Count > 0) menu.Items.Add(new SeparatorMenuItem());
                menu.Items.Add(last);
            }
        }
    }
}
