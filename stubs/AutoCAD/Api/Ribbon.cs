// Stand-in for AutoCAD's ribbon API (Autodesk.Windows, Autodesk.AutoCAD.Ribbon). This host shows no ribbon:
// ComponentManager.Ribbon stays null and the ribbon palette set's control has no tab. No WPF type is touched
// (images, orientation and command handlers are kept as object), so plug-ins load and start without WPF.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Windows;

namespace Autodesk.Windows
{
    public enum RibbonItemSize
    {
        Standard,
        Large
    }

    public enum RibbonSeparatorStyle
    {
        Line
    }

    public class RibbonItemEventArgs : EventArgs
    {
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon => null;
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;
    }

    public class RibbonControl
    {
        /// <summary>The tab with the id; there is none in this host.</summary>
        public RibbonTab FindTab(string id) => null;
    }

    public class RibbonTab
    {
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public string UID { get; set; }
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public string Name { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();

        /// <summary>The item with the id, searched through row panels too; null when absent.</summary>
        public RibbonItem FindItem(string id) => Find(Items, id);

        static RibbonItem Find(Collection<RibbonItem> items, string id) =>
            items.FirstOrDefault(i => i.Id == id) ?? items.OfType<RibbonRowPanel>().Select(r => Find(r.Items, id)).FirstOrDefault(i => i != null);
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string UID { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool IsEnabled { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
        public object Orientation { get; set; }
        public object CommandHandler { get; set; }
        public object CommandParameter { get; set; }
    }

    public class RibbonSeparator : RibbonItem
    {
        public RibbonSeparatorStyle SeparatorStyle { get; set; }
    }

    public class RibbonRowPanel : RibbonItem
    {
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonRowBreak : RibbonItem
    {
    }

    public class RibbonPanelBreak : RibbonItem
    {
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; } = new RibbonPaletteSet();
    }

    public class RibbonPaletteSet
    {
        public event EventHandler Loaded;
        public event EventHandler Unloading;
        public RibbonControl RibbonControl { get; } = new RibbonControl();
    }
}
