/*
 * Builds gauge pages from a saved layout. The constructor registers the manager in the Unity
 * container, loads the layout, makes sure at least one gauge tab exists and adds the edit menu.
 * Modules are added to UIModules and named service containers through AddServiceContainer; after
 * that, CreateGage turns one GageTabItem into a UcSingleGage. Each component ID goes through
 * GetComponent: find the component, then the module whose full type name it records, then the
 * container to use for it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MultiLayout.CustomMenu;
using MultiLayout.UiModule;
using Unity;

namespace MultiLayout
{
    /// <summary>
    /// 布局管理: 读取布局, 保存 Unity 容器与各服务的容器, 按布局用各模块的元器件填充测厚仪页面
    /// </summary>
    public class LanrotecLayoutManager
    {
        /// <summary>
        /// Static and shared; PgMenu's back button uses it, so it must be set before that page is
        /// used.
        /// </summary>
        public static NavigationService NavigationService;

        public LanrotecLayout layout = new LanrotecLayout();

        public List<IUiModule2> UIModules = new List<IUiModule2>();

        /// <summary>
        /// 服务容器的名字
        /// </summary>
        public List<string> serviceNames = new List<string>();

        /// <summary>
        /// 菜单页的按钮
        /// </summary>
        public List<IMenu> Menus = new List<IMenu>();

        IUnityContainer container;
        Dictionary<string, IUnityContainer> serviceContainers = new Dictionary<string, IUnityContainer>();

        public LanrotecLayoutManager(IUnityContainer container)
        {
            this.container = container;
            // Once registered, anything the container builds can take this manager as a
            // dependency, as PgMenu's Init does.
            container.RegisterInstance(this);
            layout.Load();
            if (layout.GageTabItems == null || layout.GageTabItems.Count == 0)
                layout.GageTabItems = new List<GageTabItem>() { new GageTabItem() };
            Menus.Add(new MainEditMenu(container, this));
        }

        public void AddServiceContainer(string name, IUnityContainer serviceContainer)
        {
            serviceNames.Add(name);
            // Registering the same name twice adds it to serviceNames again, but the dictionary
            // keeps only the newer container.
            serviceContainers[name] = serviceContainer;
        }

        /// <summary>
        /// 每个模块只保留布局里还有的元器件的参数
        /// </summary>
        public void MatchParam()
        {
            foreach (var module in UIModules)
            {
                // Collects this module's component IDs from all gauge tabs, because one module can
                // serve several tabs.
                var ids = layout.GageTabItems.SelectMany(g => g.Components)
                    .Where(c => c.Module == module.GetType().FullName)
                    .Select(c => c.ID).ToArray();
                module.MatchParam(ids);
            }
        }

        /// <summary>
        /// 一个测厚仪的页面
        /// </summary>
        public UcSingleGage CreateGage(GageTabItem item)
        {
            var gage = new UcSingleGage();
            gage.Init(this);
            // The layout's DynAreaWidth is applied to the menu panel.
            gage.stackpanel_menu.Width = layout.DynAreaWidth;
            foreach (var id in item.MenuItems)
                Add(gage.stackpanel_menu, item, id);
            foreach (var id in item.DynAreaItems)
                Add(gage.stackpanel_dynarea, item, id);
            foreach (var graphTabItem in item.Items)
            {
                var grid = new Grid();
                for (int i = 0; i < graphTabItem.RowCount; i++)
                    grid.RowDefinitions.Add(new RowDefinition() { Height = IsAuto(graphTabItem.RowDefinitions, i) ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < graphTabItem.ColumnCount; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = IsAuto(graphTabItem.ColumnDefinitions, i) ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
                foreach (var graph in graphTabItem.Graphs)
                {
                    var element = GetComponent(item, graph.ID);
                    // A component that cannot be resolved is left out and the rest of the grid is
                    // still built.
                    if (element == null)
                        continue;
                    // The graph's rectangle gives the cell position (X is the column, Y the row)
                    // and the span (Width in columns, Height in rows).
                    Grid.SetColumn(element, graph.Rect.X);
                    Grid.SetRow(element, graph.Rect.Y);
                    Grid.SetColumnSpan(element, graph.Rect.Width);
                    Grid.SetRowSpan(element, graph.Rect.Height);
                    grid.Children.Add(element);
                }
                gage.tabControl_graph.Items.Add(new TabItem() { Header = graphTabItem.Header, Content = grid });
            }
            return gage;
        }

        static bool IsAuto(List<bool> definitions, int i)
        {
            return i < definitions.Count && definitions[i];
        }

        void Add(Panel panel, GageTabItem item, int id)
        {
            var element = GetComponent(item, id);
            if (element != null)
                panel.Children.Add(element);
        }

        /// <summary>
        /// 元器件由它的模块生成, 使用它的服务的容器; 模块没有登记的, 返回 null
        /// </summary>
        FrameworkElement GetComponent(GageTabItem item, int id)
        {
            var component = item.Components.Find(c => c.ID == id);
            // Gives null when the ID is not in this tab's Components, or when no registered module
            // has the recorded type name.
            var module = component == null ? null : UIModules.Find(m => m.GetType().FullName == component.Module);
            if (module == null)
                return null;
            // The component's own container name comes first, then the tab's name; if the name is
            // null or not registered, the root container is used.
            string name = component.ServiceContainerName ?? item.ServiceContainerName;
            var serviceContainer = name != null && serviceContainers.ContainsKey(name) ? serviceContainers[name] : container;
            return module.GetComponent(id, serviceContainer);
        }
    }
}
