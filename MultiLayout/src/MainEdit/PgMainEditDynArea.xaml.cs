/*
 * Edits the dynamic-area components of one gage tab. Init builds the toolbox types and a working
 * list of components from the tab's DynAreaItems. UpdateDynArea then shows one button per
 * component in stackpanel_dynArea and subscribes to changes in that list. From then on, every add,
 * move or remove on Items is mirrored into the panel's children and into each type's Count, so
 * panel order must stay equal to Items order. Editing happens in a modal WdDynAreaConfig that
 * works on the same Items list, and the back button writes Items back into the tab before
 * navigating away.
 */
namespace MultiLayout.MainEdit {
    using LANROTEC.ControlLibrary;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using UiModule;
    /// <summary>
    /// PgMainEditDynArea.xaml 的交互逻辑
    /// </summary>
    public partial class PgMainEditDynArea : Page {
        private LanrotecLayout layout;
        private LanrotecLayoutManager manager;
        private GageTabItem gageTabItem;
        private ObservableCollection<MeComponentType> ToolboxItems;
        /// <summary>
        /// Working list of components; the button at panel index i belongs to the component at
        /// Items index i, which the Move branch of the change handler relies on.
        /// </summary>
        private ObservableCollection<MeLanrotecComponent> Items;
        public PgMainEditDynArea() { InitializeComponent(); }

        public void Init(GageTabItem gageTabItem, LanrotecLayoutManager manager) {
            this.manager = manager;
            layout = manager.layout;
            this.gageTabItem = gageTabItem;
            DataContext = gageTabItem;
            // ToolboxItems is built first because the component conversion below receives it to
            // resolve each component's type.
            ToolboxItems = GraphConverter.GetToolboxItems(this.manager, ComponentType.DynArea);
            Items = GraphConverter.GetMeLanrotecComponents(gageTabItem, gageTabItem.DynAreaItems, ToolboxItems);
            itemsControl_toolbox.ItemsSource = ToolboxItems;
            UpdateDynArea();
        }

        /// <summary>
        /// Fills the panel, then subscribes, then recounts: the handler reacts only to later
        /// changes, so the initial counts come from UpdateComponentTypeCount instead of from Add
        /// events.
        /// </summary>
        private void UpdateDynArea() {
            UpdateStackpanel(stackpanel_dynArea, Items);
            Items.CollectionChanged += Items_CollectionChanged;
            UpdateComponentTypeCount();
        }

        /// <summary>
        /// Only Add, Move and Remove are handled; a Replace or Reset would leave the panel and
        /// counts out of step with Items.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
            case NotifyCollectionChangedAction.Add:
                foreach (MeLanrotecComponent c in e.NewItems) {
                    var type = c.Type;
                    type.Count++;
                    // Appending at the end matches Items.Add, which also appends.
                    ButtonComponentAdd(stackpanel_dynArea, c);
                }
                break;
            case NotifyCollectionChangedAction.Move:
                // Relocates the button at the old index, e.g. Move(2,0) takes the third button and
                // inserts it first, mirroring the list.
                var bt = stackpanel_dynArea.Children[e.OldStartingIndex] as Button;
                stackpanel_dynArea.Children.RemoveAt(e.OldStartingIndex);
                stackpanel_dynArea.Children.Insert(e.NewStartingIndex, bt);
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (MeLanrotecComponent c in e.OldItems) {
                    var type = c.Type;
                    type.Count--;
                    // The button is found through the reference stored in ButtonComponentAdd
                    // rather than by index.
                    var button = c.mButton;
                    stackpanel_dynArea.Children.Remove(button);
                }
                break;
            }
        }

        /// <summary>
        /// Counts by reference equality: with components of types A, A, B, A gets 2, B gets 1 and
        /// any unused toolbox type gets 0.
        /// </summary>
        private void UpdateComponentTypeCount() {
            foreach (var type in ToolboxItems) {
                type.Count = Items.Count(c => c.Type == type);
            }
        }

        private void UpdateStackpanel(StackPanel stackpanel, ObservableCollection<MeLanrotecComponent> components) {
            stackpanel.Children.Clear();
            for (int i = 0; i < components.Count(); i++) {
                var c = components[i];
                ButtonComponentAdd(stackpanel, c);
            }
        }

        /// <summary>
        /// 元器件按钮样式
        /// </summary>
        /// <param name="stackpanel"></param>
        /// <param name="c"></param>
        private void ButtonComponentAdd(StackPanel stackpanel, MeLanrotecComponent c) {
            var button = new Button();
            // Stored so the Remove branch can take this exact button out of the panel.
            c.mButton = button;
            // The delete handler finds the enclosing component button by this name.
            button.Name = "button_component";
            button.Style = Resources["ButtonStyle_component"] as Style;
            button.Background = c.Type.Background;
            button.Click += button_componentEdit_Click;
            button.DataContext = c;
            // Tag carries the component so the edit and delete handlers can look it up in Items.
            button.Tag = c;
            stackpanel.Children.Add(button);
        }

        private void button_componentDel_Click(object sender, RoutedEventArgs e) {
            // Marks the click handled so it does not travel on to the enclosing component button
            // and also open the edit dialog.
            e.Handled = true;
            var button=COMMON.GetParent<Button>(sender as DependencyObject, "button_component");
            if (button == null) { return; }
            var res = MyMessageBox.Show("组件将要被删除,是否确定?");
            if (res == true) {
                var c =button.Tag as MeLanrotecComponent;
                // Removal raises CollectionChanged, which drops the button and decrements the type
                // count.
                Items.Remove(c);
            }
        }

        /// <summary>
        /// 添加新的元器件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_componentNew_Click(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            var type = button.Tag as MeComponentType;
            // A type with IsEnable false cannot be added again; the user is told and nothing
            // changes.
            if (type.IsEnable == false) {
                string txt = "不能再次添加";
                MyMessageBox.Show(txt);
                return;
            }
            // The new component takes the tab's service container name; adding it to Items creates
            // its button through the change handler.
            var newProcess = new MeLanrotecComponent { Type = type, ServiceContainerName = gageTabItem.ServiceContainerName };
            Items.Add(newProcess);
        }
        /// <summary>
        /// 编辑元器件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_componentEdit_Click(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            var component = button.Tag as MeLanrotecComponent;
            int Idx = Items.IndexOf(component);;
            // A component no longer in Items gives -1 and the dialog is not opened.
            if (Idx == -1) { return; }
            var wd =new WdDynAreaConfig();
            wd.Init(Items, Idx, manager.serviceNames);
            wd.Owner = COMMON.GetWindow(this);
            wd.ShowDialog();
        }

        private void btnBackClick(object sender, RoutedEventArgs e) {
            // Writes the edited list back into the tab's DynAreaItems; without this step the edits
            // would not reach the tab.
            GraphConverter.ToLanrotecComponents(Items, gageTabItem, gageTabItem.DynAreaItems);
            NavigationService.GoBack();
        }


    }
}
