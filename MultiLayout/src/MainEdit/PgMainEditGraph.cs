/*
 * Edits the chart tabs of one GageTabItem. Init converts the GageTabItem into an observable list
 * of MeGraphTabItem models and a fixed toolbox of component types, then builds one TabItem per
 * model. Each TabItem holds a Grid laid out from that model's rows, columns and components. Add,
 * move and remove changes on the model list are copied onto the TabControl by index, so tab order
 * must always match list order. Tabs, models and components keep back-references (mTabItem,
 * mButton, mItem) that the handlers use to reach the grid or button to update, and edits reach the
 * GageTabItem only when the back button is pressed.
 */
using LANROTEC.ControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Navigation;
using MultiLayout.UiModule;
using System.Windows.Media;
using System.ComponentModel;
using System.Drawing;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// PgMainEditGraph.xaml 的交互逻辑
    /// </summary>
    public partial class PgMainEditGraph : Page
    {
        /// <summary>
        /// Source of the toolbox component types and of the service names offered in WdGraphConfig.
        /// </summary>
        private LanrotecLayoutManager manager;
        private LanrotecLayout layout;
        /// <summary>
        /// Both the source and the sink of the edit: Init reads it and btnBackClick writes to it.
        /// It also supplies the default service container name for new components.
        /// </summary>
        private GageTabItem gageTabItem;

        /// <summary>
        /// Working copy of the tabs. tabcontrol.Items mirrors its order one to one, and the Move
        /// and Remove handling depends on that.
        /// </summary>
        private ObservableCollection<MeGraphTabItem> Items;
        /// <summary>
        /// Counts on these entries are either fully recomputed by UpdateComponentTypeCount or
        /// adjusted by one when a component is added or deleted.
        /// </summary>
        private ObservableCollection<MeComponentType> ToolboxItems;//固有数据
        public PgMainEditGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the page is used. The toolbox must exist before the tab models are
        /// built from it, and UpdateTabControl reads both.
        /// </summary>
        public void Init(GageTabItem gageTabItem, LanrotecLayoutManager manager)
        {
            this.manager = manager;
            this.layout = this.manager.layout;
            this.gageTabItem = gageTabItem;

            ToolboxItems = GraphConverter.GetToolboxItems(manager, ComponentType.Graph);

            Items = GraphConverter.GetMeGraphTabItems(gageTabItem, ToolboxItems);

            this.DataContext =gageTabItem;

            this.itemsControl_toolbox.ItemsSource = ToolboxItems;

            UpdateTabControl();
        }

        /// <summary>
        /// Raised by a tab model when its row or column count changes. The whole grid is rebuilt
        /// from the model rather than patched, and usage counts are then recomputed across all
        /// tabs.
        /// </summary>
        private void Page_MainEditGraph_RCChanged(MeGraphTabItem obj)
        {
            Grid grid = obj.mTabItem.Content as Grid;
            if (grid == null) return;
            UpdateGrid(grid, obj);
            UpdateComponentTypeCount();
        }

        /// <summary>
        /// Rebuilds every tab from scratch, then starts listening for list changes so that later
        /// additions, moves and removals update tabs one at a time.
        /// </summary>
        private void UpdateTabControl()
        {
            this.tabcontrol.Items.Clear();

            for (int i = 0; i < Items.Count(); i++)
            {
                TabControlAdd(Items[i]);
            }

            //绑定下一次集合变化
            Items.CollectionChanged += Items_CollectionChanged;

            UpdateComponentTypeCount();
        }

        /// <summary>
        /// Keeps tabcontrol.Items in step with Items by position. Only Add, Move and Remove are
        /// handled, so a Reset or Replace leaves the tabs as they are.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (MeGraphTabItem item in e.NewItems)
                    {
                        TabControlAdd(item);
                    }
                    // A batch add still selects only the last tab, which is the newest when items
                    // are appended, as button_itemAdd_Click does.
                    this.tabcontrol.SelectedIndex = this.tabcontrol.Items.Count - 1;
                    break;
                case NotifyCollectionChangedAction.Move:

                    //选项移动 处理
                    var tabitem = this.tabcontrol.Items[e.OldStartingIndex] as TabItem;

                    // Removing the selected tab makes the TabControl pick another one, so the
                    // moved tab is selected again after reinsertion.
                    if (this.tabcontrol.SelectedItem == tabitem)//如果当前的选中项是该选项
                    {
                        this.tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                        this.tabcontrol.Items.Insert(e.NewStartingIndex, tabitem);
                        this.tabcontrol.SelectedItem = tabitem;
                    }
                    else
                    {
                        //比较好的处理方式, 不需要重新生成选项卡 调换
                        this.tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                        this.tabcontrol.Items.Insert(e.NewStartingIndex, tabitem);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // OldStartingIndex is valid for tabcontrol.Items because tab positions match
                    // list positions. Counts are recomputed because the removed tab's components
                    // no longer count.
                    this.tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                    UpdateComponentTypeCount();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tag and mTabItem link tab and model both ways: handlers go from a clicked tab to its
        /// model through Tag, and from a model to its grid through mTabItem.
        /// </summary>
        private void TabControlAdd(MeGraphTabItem item)
        {
            TabItem tabItem = new TabItem() { Tag = item };
            // The header follows the model's Title through this binding, so a later Title change
            // updates the tab without rebuilding it.
            tabItem.SetBinding(TabItem.HeaderProperty, new Binding("Title") { Source = item });
            item.mTabItem = tabItem;//反向绑定
            Grid grid = new Grid();
            grid.Style = this.Resources["GridStyle_grid"] as Style;
            UpdateGrid(grid, item);
            tabItem.Content = grid;
            this.tabcontrol.Items.Add(tabItem);

            // Subscribed once per tab, so a row or column count change rebuilds only this tab's
            // grid.
            item.RCChanged += Page_MainEditGraph_RCChanged;
        }

        /// <summary>
        /// Row 0 and column 0 are 20-pixel header strips, and each model row or column adds one
        /// star-sized track after them, so model index i sits at grid index i + 1. For 2 rows and 3
        /// columns the grid is 3 by 4, holding 3 column toggles in row 0, 2 row toggles in column
        /// 0, 2 vertical lines, 1 horizontal line, then one button per component.
        /// </summary>
        private void UpdateGrid(Grid grid, MeGraphTabItem item)
        {
            grid.RowDefinitions.Clear();
            //1 标题行
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = new GridLength(20);
            grid.RowDefinitions.Add(rowDef);
            //n
            for (int i = 0; i < item.RowDefinitions.Count(); i++)
            {
                rowDef = new RowDefinition();
                grid.RowDefinitions.Add(rowDef);
            }

            grid.ColumnDefinitions.Clear();
            //1 标题列
            ColumnDefinition colDef = new ColumnDefinition();
            colDef.Width = new GridLength(20);
            grid.ColumnDefinitions.Add(colDef);

            //m
            for (int i = 0; i < item.ColumnDefinitions.Count(); i++)
            {
                colDef = new ColumnDefinition();
                grid.ColumnDefinitions.Add(colDef);
            }

            grid.Children.Clear();
            //添加分割列的按键 水平分割行
            for (int i = 0; i < item.ColumnDefinitions.Count(); i++)
            {
                var toggle = new ToggleButton();
                // Column toggle i sits above model column i in the header row. Its IsChecked is
                // bound two-way by default to the model's ColumnDefinitions entry i.
                toggle.SetValue(Grid.ColumnProperty, i + 1);
                toggle.Style = this.Resources["ToggleButtonStyle_auto"] as Style;
                toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("ColumnDefinitions[" + i.ToString() + "]") { Source = item });
                grid.Children.Add(toggle);
            }
            //添加分割行的按键 垂直分割列
            for (int i = 0; i < item.RowDefinitions.Count(); i++)
            {
                var toggle = new ToggleButton();
                // Row toggles go in the header column, one per model row, bound the same way to
                // RowDefinitions entry i.
                toggle.SetValue(Grid.RowProperty, i + 1);
                toggle.Style = this.Resources["ToggleButtonStyle_auto"] as Style;
                toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("RowDefinitions[" + i.ToString() + "]") { Source = item });
                grid.Children.Add(toggle);
            }
            //添加分割列的线
            for (int i = 0; i < item.ColumnDefinitions.Count() - 1; i++)
            {
                // One line per gap between columns, so n columns give n - 1 lines. Each line
                // starts at column i + 1 and spans every row, the header row included.
                var border = new Border();
                border.SetValue(Grid.ColumnProperty, i + 1);
                border.SetValue(Grid.RowSpanProperty, item.RowDefinitions.Count() + 1);
                border.Style = this.Resources["BorderStyle_vGridLine"] as Style;
                grid.Children.Add(border);
            }

            //添加分割行的线
            for (int i = 0; i < item.RowDefinitions.Count() - 1; i++)
            {
                // The same for rows: n - 1 lines, each spanning all columns including the header
                // column.
                var border = new Border();
                border.SetValue(Grid.RowProperty, i + 1);
                border.SetValue(Grid.ColumnSpanProperty, item.ColumnDefinitions.Count() + 1);
                border.Style = this.Resources["BorderStyle_hGridLine"] as Style;
                grid.Children.Add(border);
            }

            //添加 按键组件
            for (int i = 0; i < item.Components.Count; i++)
            {
                // Each component's button is placed from its Rect exactly as stored in the model.
                MeGraphComponent c = item.Components[i];
                ButtonComponentAdd(grid, c);
            }
        }

        /// <summary>
        /// 更新组件用量计数
        /// </summary>
        private void UpdateComponentTypeCount()
        {
            // Recounts from scratch over every tab, matching components to a type with ==, so each
            // count is the number of placed components of that type across all tabs.
            foreach (var type in ToolboxItems)
            {
                type.Count = Items.Sum(item => item.Components.Count(c => c.Type == type));
            }
        }

        /// <summary>
        /// 添加组件按键
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="c"></param>
        private void ButtonComponentAdd(Grid grid, MeGraphComponent c)
        {
            Button button = new Button();
            c.mButton = button;
            // The name lets button_componentDel_Click find this button as the ancestor of its
            // delete control. Tag and DataContext both hold the component.
            button.Name = "button_component";
            button.Style = this.Resources["ButtonStyle_component"] as Style;
            button.Background = c.Type.Background;
            button.Click += button_componentEdit_Click;
            // Must come after mButton is set, because SetButtonComponentRect reads the button from
            // the component.
            SetButtonComponentRect(c);
            // From here on, changing the component's Rect moves or removes this button.
            c.PropertyChanged += C_PropertyChanged;
            button.DataContext = c;
            button.Tag = c;

            grid.Children.Add(button);
        }

        /// <summary>
        /// Maps a component Rect onto grid cells, adding 1 to skip the header row and column. For
        /// example, Rect(0, 1, 2, 1) gives column 1, row 2, column span 2 and row span 1.
        /// </summary>
        private void SetButtonComponentRect(MeGraphComponent c)
        {
            Button button = c.mButton;
            button.SetValue(Grid.ColumnProperty, c.Rect.X + 1);
            button.SetValue(Grid.RowProperty, c.Rect.Y + 1);
            button.SetValue(Grid.ColumnSpanProperty, c.Rect.Width);
            button.SetValue(Grid.RowSpanProperty, c.Rect.Height);
        }

        /// <summary>
        /// 处理组件位置属性发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void C_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Rect")
            {
                //1 判断 组件尺寸都为空 则 删除
                MeGraphComponent component = sender as MeGraphComponent;
                // System.Drawing.Rectangle.IsEmpty is true only when X, Y, Width and Height are
                // all zero. The button is then taken off the tab's grid, which is found through
                // mItem and mTabItem.
                if (component.Rect.IsEmpty)
                {
                    Grid grid = component.mItem.mTabItem.Content as Grid;
                    grid.Children.Remove(component.mButton);
                    return;
                }
                //2 尺寸还在 则 更新位置
                SetButtonComponentRect(component);
            }
        }

        /// <summary>
        /// 删除当前页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_itemDel_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;//防止触发父亲的触发事件stackpanel
            
            //寻找父亲是TabItem
            TabItem item = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (item == null)
            {
                return;
            }
            // A tab whose Tag is not a model in Items yields -1 and is ignored.
            int index = Items.IndexOf(item.Tag as MeGraphTabItem);
            if (index < 0)
            {
                return;
            }

            string message = "页面将要被删除, 是否确定？";

            var result = MyMessageBox.Show(message);
            if (result == true)
            {
                // Removing from the list is enough: the Remove branch of Items_CollectionChanged
                // deletes the tab and recounts usage.
                Items.RemoveAt(index);
            }
        }

        /// <summary>
        /// 编辑当前页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_itemEdit_Click(object sender, RoutedEventArgs e)
        {
            TabItem item = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (item == null)
            {
                return;
            }
            int index = Items.IndexOf(item.Tag as MeGraphTabItem);
            if (index < 0)
            {
                return;
            }
            // The dialog gets the whole list and the index so it can reorder tabs. Its moves reach
            // the TabControl through Items_CollectionChanged.
            WdGraphTabItemConfig wd = new WdGraphTabItemConfig();
            wd.Init(Items, index);
            wd.Owner = COMMON.GetWindow(this);
            wd.ShowDialog();
        }

        /// <summary>
        /// 添加新的页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_itemAdd_Click(object sender, RoutedEventArgs e)
        {
            MeGraphTabItem item = new MeGraphTabItem();
            // The Add branch of Items_CollectionChanged creates the tab and selects it.
            Items.Add(item);
        }

        private void button_componentNew_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabItem = tabcontrol.SelectedItem as TabItem;
            if (tabItem == null)
            {
                Window_WarningTip.Show("错误", "没有选择图表页面");
                return;
            }
            MeGraphTabItem item = tabItem.Tag as MeGraphTabItem;

            // GetFreeLocal reports that there is no free cell by setting X to -1.
            System.Drawing.Point p = item.GetFreeLocal();
            if (p.X == -1)
            {
                Window_WarningTip.Show("错误", "没有空间放置组件");
                return;
            }

            Button button = sender as Button;
            // The clicked toolbox button carries its component type in Tag. A type whose IsEnable
            // is false is rejected here.
            MeComponentType componentType = button.Tag as MeComponentType;
            if (componentType.IsEnable == false)
            {
                Window_WarningTip.Show("错误", "不能重复放置组件");
                return;
            }


            // The new component starts as a one-cell rectangle at the free cell and takes the
            // gage's service container name. The dialog edits a copy, so c keeps these values
            // until the result has been checked.
            MeGraphComponent c = new MeGraphComponent() { Type = componentType, Rect = new Rectangle(p.X, p.Y, 1, 1), ServiceContainerName = gageTabItem.ServiceContainerName };
            WdGraphConfig wd = new WdGraphConfig();
            wd.Init(c, manager.serviceNames);
            wd.Owner = COMMON.GetWindow(this);
            if (wd.ShowDialog() == true)
            {
                // The edited rectangle is validated against the tab before anything changes. On
                // failure the component is discarded.
                if (!item.IsComponentRectVaild(wd.Result.Rect))
                {
                    Window_WarningTip.Show("错误", " 组件位置尺寸出错,不能添加");
                    return;
                }
                // Rect is set before the button exists and before C_PropertyChanged is attached,
                // so no change handling runs for this assignment.
                c.Rect = wd.Result.Rect;
                c.ServiceContainerName = wd.Result.ServiceContainerName;
                item.Components.Add(c);
                // C_PropertyChanged and button_componentDel_Click later need mItem to reach the
                // tab's grid.
                c.mItem = item;
                // Adjusted by one here instead of doing a full recount.
                componentType.Count++;
                ButtonComponentAdd(tabItem.Content as Grid, c);
            }
        }


        /// <summary>
        /// 删除组件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_componentDel_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;//防止触发父亲的触发事件stackpanel
            // Walks up from the delete control to the enclosing component button, using the name
            // button_component set in ButtonComponentAdd.
            Button button = COMMON.GetParent<Button>(sender as DependencyObject, "button_component");
            if (button == null)
            {
                return;
            }

            string message = " 组件将要被删除,是否确定";

            var result = MyMessageBox.Show(message);
            if (result == true)
            {
                MeGraphComponent component = button.Tag as MeGraphComponent;
                // The model, the type count and the grid are updated one after another. The grid
                // is reached through the component's tab.
                component.mItem.Components.Remove(component);
                component.Type.Count--;

                //从按钮容器里移除
                Grid grid = component.mItem.mTabItem.Content as Grid;
                grid.Children.Remove(button);
            }
        }

        /// <summary>
        /// 组件按键点击进行编辑 Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_componentEdit_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MeGraphComponent c = button.Tag as MeGraphComponent;
            WdGraphConfig wd = new WdGraphConfig();
            wd.Init(c, manager.serviceNames);
            wd.Owner = COMMON.GetWindow(this);

            if (wd.ShowDialog() == true)
            {
                // Unlike the add path, this check is also given the component itself along with
                // the new rectangle.
                if (!c.mItem.IsComponentRectVaild(wd.Result.Rect, c))
                {
                    Window_WarningTip.Show("错误", "组件添加出错");
                    return;
                }
                //属性变更处理 特别是rect 处理好和添加时相同辅助操作
                c.Rect = wd.Result.Rect;
                c.ServiceContainerName = wd.Result.ServiceContainerName;
            }
        }

        private void btnBackClick(object sender, RoutedEventArgs e)
        {
            // Stores the edited tabs in the GageTabItem before going back to the previous page.
            GraphConverter.ToGraphTabItems(Items, gageTabItem);
            NavigationService.GoBack();
        }

    }
}
