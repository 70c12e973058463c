// Revit stand-in (RevitAPIUI): the ribbon an add-in builds at startup, kept as tabs of panels of items, so whoever
// plays Revit's part can read back what it was given (RibbonTabs, GetItems).
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _ribbonTabs = new();

        /// <summary>The tabs created so far, each with its panels in creation order.</summary>
        public IReadOnlyDictionary<string, List<RibbonPanel>> RibbonTabs => _ribbonTabs;

        public void CreateRibbonTab(string tabName)
        {
            if (_ribbonTabs.ContainsKey(tabName))
                throw new Exceptions.ArgumentException($"Tab '{tabName}' already exists.");
            _ribbonTabs[tabName] = new List<RibbonPanel>();
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _ribbonTabs.TryGetValue(tabName, out var panels)
                ? new List<RibbonPanel>(panels)
                : throw new Exceptions.ArgumentException($"Tab '{tabName}' does not exist.");

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = _ribbonTabs.TryGetValue(tabName, out var found)
                ? found
                : throw new Exceptions.ArgumentException($"Tab '{tabName}' does not exist.");
            if (panels.Exists(p => p.Name == panelName))
                throw new Exceptions.ArgumentException($"Panel '{panelName}' already exists on tab '{tabName}'.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Exists(i => i.Name == itemData.Name))
                throw new Exceptions.ArgumentException($"Item '{itemData.Name}' already exists on panel '{Name}'.");
            // Only name and text reach the item; tooltip and images are dropped, while Revit's
            // PushButton keeps them.
            var item = new PushButton(itemData.Name, itemData.Text);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string name, string itemText) { Name = name; ItemText = itemText; }

        public string Name { get; }
        public string ItemText { get; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(string name, string itemText) : base(name, itemText) { }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }
}
