// Stand-in for Autodesk's AdWindows.dll (namespace Autodesk.Windows): Revit's ribbon as its tabs,
// panels and items, only the members the add-ins call. The host's ribbon starts empty.
using System;
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Id { get; set; }
    }

    public class RibbonSplitButton : RibbonItem { }

    public class UIElementActivatedEventArgs : EventArgs
    {
        public UIElementActivatedEventArgs(RibbonItem item) { Item = item; }
        public RibbonItem Item { get; private set; }
    }
}
