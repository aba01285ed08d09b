/*
 * Edits the menu items of one gage tab. Init fills the toolbox with menu-type entries, turns the
 * tab's MenuItems into an observable Items list, and places one button per component in spMenu.
 * After that the list drives the panel: its CollectionChanged handler adds, moves or removes
 * buttons and adjusts each type's Count, so spMenu's children stay in the same order as Items.
 * Toolbox clicks append components, and a component click opens WdMenuConfig on the same list.
 * Going back passes the list back into the tab's MenuItems.
 */
using LANROTEC.ControlLibrary;
using MultiLayout.CustomMenu;
using MultiLayout.UiModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// PgMeMenu.xaml 的交互逻辑
    /// </summary>
    public partial class PgMeMenu : Page
    {
        LanrotecLayout layout;
        LanrotecLayoutManager manager;
        private GageTabItem gageTabItem;
        private ObservableCollection<MeComponentType> ToolboxItems;
        private ObservableCollection<MeLanrotecComponent> Items;
        public PgMeMenu()
        {
            InitializeComponent();
        }
        public void Init(GageTabItem gageTabItem, LanrotecLayoutManager manager)
        {
            this.manager = manager;
            this.layout = manager.layout;
            this.gageTabItem = gageTabItem;
            this.DataContext = gageTabItem;

            ToolboxItems     = GraphConverter.GetToolboxItems  (manager, ComponentType.Menu);
            Items            = GraphConverter.GetMeLanrotecComponents (gageTabItem, gageTabItem.MenuItems, ToolboxItems);

            itemsControl_toolbox.ItemsSource = ToolboxItems;

            UpdateMenu();
        }
        /// <summary>
        /// The panel is filled before the handler is attached, so the Add case does not count the
        /// initial buttons; UpdateComponentTypeCount sets those counts directly instead.
        /// </summary>
        private void UpdateMenu()
        {
            UpdateStackpanel(spMenu, Items);
            Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            UpdateComponentTypeCount();
        }
        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // A Reset changes neither the panel nor any Count.
                case NotifyCollectionChangedAction.Reset:
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (MeLanrotecComponent item in e.NewItems)
                    {
                        MeComponentType type = item.Type;
                        type.Count++;
                        // The button is appended at the end of the panel, which matches Items.Add
                        // appending the component.
                        ButtonComponentAdd(spMenu, item);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // This relies on panel child indices matching Items indices; for example, a
                    // move from 2 to 1 takes out the third button and reinserts it as the second.
                    var button = spMenu.Children[e.OldStartingIndex] as Button;
                    spMenu.Children.RemoveAt(e.OldStartingIndex);
                    spMenu.Children.Insert(e.NewStartingIndex, button);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (MeLanrotecComponent item in e.OldItems)
                    {
                        MeComponentType type = item.Type;
                        type.Count--;
                        // The button is found through mButton, which was set when it was created,
                        // not by its index.
                        var btn = item.mButton;
                        spMenu.Children.Remove(btn);
                    }
                    break;
            }
        }
        private void UpdateComponentTypeCount()
        {
            // Counts the components whose Type is this toolbox entry; for example, two items of
            // one type set its Count to 2.
            foreach (var type in ToolboxItems)
                type.Count = Items.Count(c => c.Type == type);
        }
        void UpdateStackpanel(StackPanel stackpanel, ObservableCollection<MeLanrotecComponent> components)
        {
            stackpanel.Children.Clear();

            for (var i = 0; i < components.Count(); i++)
            {
                var fc = components[i];
                ButtonComponentAdd(stackpanel, fc);
            }
        }
        void ButtonComponentAdd(StackPanel stackpanel, MeLanrotecComponent c)
        {
            var btn =  new Button();
            // Keeping the button on the component lets the Remove case find it, and Tag lets the
            // click handler get the component back.
            c.mButton = btn;
            btn.Background = c.Type.Background;
            btn.Click += new RoutedEventHandler(button_componentEdit_Click);
            btn.DataContext = c;
            btn.Tag = c;
            stackpanel.Children.Add(btn);
        }
        #region 右侧 点击新建组件
        private void button_componentNew_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var myComponentType = btn.Tag as MeComponentType;
            // When IsEnable is false, a message is shown instead of adding.
            if (!myComponentType.IsEnable)
            {
                string msg = "不能再次添加";
                MyMessageBox.Show(msg);
                return;
            }
            var c = new MeLanrotecComponent
            {
                Type = myComponentType,
                ServiceContainerName = gageTabItem.ServiceContainerName,
            };
            // Adding raises CollectionChanged, which creates the button and increments the type's
            // Count.
            Items.Add(c);
        }
        #endregion
        #region 左侧 点击编辑组件
        private void button_componentEdit_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var fc = btn.Tag as MeLanrotecComponent;
            var idx = Items.IndexOf(fc);
            // A component no longer in Items gets index -1 and opens nothing.
            if (idx == -1) { return; }
            var wd = new WdMenuConfig();
            // The dialog gets the same Items list and index, so its moves and removals update this
            // page's panel through CollectionChanged.
            wd.Init(this.Items, idx, manager.serviceNames);
            wd.Owner = COMMON.GetWindow(this);
            wd.ShowDialog();
        }
        #endregion
        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            // Items is written back through GraphConverter into the tab's MenuItems before
            // navigating back.
            GraphConverter.ToLanrotecComponents(Items, gageTabItem, gageTabItem.MenuItems);
            this.NavigationService.GoBack();
        }
    }
}
