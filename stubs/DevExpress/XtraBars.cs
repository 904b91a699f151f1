// Stand-in for DevExpress XtraBars (bar manager, bars, bar buttons, dock controls) and LookAndFeel:
// a bar shows its buttons as a ToolStrip inside its StandaloneBarDockControl; a click raises ItemClick.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars
{
    public enum BarCanDockStyle { None, Standalone }

    public enum BarDockStyle { None, Standalone }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarItem : Component
    {
        internal readonly ToolStripButton Button = new ToolStripButton();
        private bool enabled = true;

        public BarItem() { Button.Click += (s, e) => PerformClick(); }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Caption { get { return Button.Text; } set { Button.Text = value; } }
        public Image Glyph { get { return Button.Image; } set { Button.Image = value; } }
        public string Hint { get { return Button.ToolTipText; } set { Button.ToolTipText = value; } }
        public bool Enabled { get { return enabled; } set { enabled = value; Button.Enabled = value; } }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Clicks the item as its toolbar button does: raises ItemClick unless the item is disabled.</summary>
        public void PerformClick()
        {
            if (enabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem { }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawDragBorder { get; set; }
    }

    public class Bar
    {
        private StandaloneBarDockControl dock;

        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public Point FloatLocation { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public BarOptions OptionsBar { get; } = new BarOptions();
        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();

        public StandaloneBarDockControl StandaloneBarDockControl
        {
            get { return dock; }
            set { dock?.Strip.Items.Clear(); dock = value; Show(); }
        }

        // puts the linked items' buttons on the dock control's tool strip
        internal void Show()
        {
            if (dock == null) return;
            dock.Strip.Items.Clear();
            foreach (LinkPersistInfo link in LinksPersistInfo) dock.Strip.Items.Add(link.Item.Button);
        }
    }

    public class BarManager : Component, ISupportInitialize
    {
        public BarManager(IContainer container) { container?.Add(this); }

        public Control Form { get; set; }
        public int MaxItemId { get; set; }
        public List<Bar> Bars { get; } = new List<Bar>();
        public List<BarItem> Items { get; } = new List<BarItem>();
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { Bars.ForEach(b => b.Show()); }
    }

    public class BarDockControl : Control { }

    public class StandaloneBarDockControl : BarDockControl
    {
        internal readonly ToolStrip Strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, ShowItemToolTips = true };

        public StandaloneBarDockControl() { Controls.Add(Strip); }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool AutoSizeInLayoutControl { get; set; }

        // the bar fills the whole control whatever its Padding
        public override Rectangle DisplayRectangle => ClientRectangle;
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        /// <summary>
        /// Setting this changes nothing in this stub; in DevExpress it makes the controls paint
        /// with the Windows theme.
        /// </summary>
        public bool UseWindowsXPTheme { get; set; }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container) { container?.Add(this); }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }
}
