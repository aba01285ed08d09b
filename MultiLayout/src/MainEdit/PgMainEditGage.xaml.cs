/*
 * Edits the set of gage tabs in a layout. Init loads the layout's tabs into a separate working
 * collection, and UpdateTabControl creates one TabItem per entry with a UcMeGageTabItem as its
 * content. Items_CollectionChanged keeps tabcontrol.Items in the same order as Items when entries
 * are added, moved (for example from WdGageTabItemConfig) or removed. Nothing reaches the layout
 * until OK or Back with confirmation: these assign Items to layout.GageTabItems, save, call
 * MatchParam and restart the application.
 */
namespace MultiLayout.MainEdit {
    using LANROTEC.ControlLibrary;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// PgMainEditGage.xaml 的交互逻辑
    /// </summary>
    public partial class PgMainEditGage : Page {
        private LanrotecLayoutManager manager;
        private LanrotecLayout layout;

        /// <summary>
        /// 记录GageTabItem集合
        /// </summary>
        private ObservableCollection<GageTabItem> Items = new ObservableCollection<GageTabItem>();

        public PgMainEditGage() { InitializeComponent(); }

        public void Init(LanrotecLayoutManager manager) {
            this.manager = manager;
            layout = this.manager.layout;
            if (layout.GageTabItems != null) {
                // Serializing and deserializing creates new GageTabItem objects, so edits here
                // leave layout.GageTabItems untouched until it is saved.
                var str = JsonConvert.SerializeObject(layout.GageTabItems);
                var list = JsonConvert.DeserializeObject<List<GageTabItem>>(str);
                foreach (var item in list) {
                    Items.Add(item);
                }
            }
            UpdateTabControl();
        }

        private void UpdateTabControl() {
            tabcontrol.Items.Clear();
            for (int i = 0; i < Items.Count(); i++) {
                TabControlAdd(Items[i]);// 重新添加显示界面
            }

            // 添加对于集合操作的响应函数, 主要是为了同步显示界面和数据的更新操作
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Each TabItem sits at the same index as its GageTabItem, which the Move and Remove
        /// branches depend on.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
            case NotifyCollectionChangedAction.Add:
                foreach (GageTabItem item in e.NewItems) {
                    TabControlAdd(item);
                }

                // New entries are appended, so selecting the last tab shows the one just added.
                tabcontrol.SelectedIndex = tabcontrol.Items.Count - 1;
                break;
            case NotifyCollectionChangedAction.Move:
                var tabitem = tabcontrol.Items[e.OldStartingIndex] as TabItem;
                // Removing the selected tab from the TabControl changes the selection, so it is
                // reselected after being reinserted.
                if (tabcontrol.SelectedItem == tabitem) {
                    tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                    tabcontrol.Items.Insert(e.NewStartingIndex, tabitem);
                    tabcontrol.SelectedItem = tabitem;
                } else {
                    tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                    tabcontrol.Items.Insert(e.NewStartingIndex, tabitem);
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // RemoveAt on Items reports a single item at OldStartingIndex, which is also the
                // tab's index.
                tabcontrol.Items.RemoveAt(e.OldStartingIndex);
                break;
            }
        }



        private void TabControlAdd(GageTabItem item) {
            TabItem tabitem = new TabItem() { Tag = item };
            // The header is bound to Title, so a title changed in the config dialog appears on the
            // tab at once.
            tabitem.SetBinding(TabItem.HeaderProperty, new System.Windows.Data.Binding("Title") { Source = item });
            var only = new UcMeGageTabItem();
            only.Init(item, manager);
            tabitem.Content = only;
            tabcontrol.Items.Add(tabitem);
        }

        #region 按钮响应事件
        private void button_ok_Click(object sender, RoutedEventArgs e) {
            string txt = "需要重启，才能生效";
            var result = MyMessageBox.Show(txt);
            if (result == true) {
                // ToList captures the current tab order, including any moves.
                layout.GageTabItems = Items.ToList();
                layout.Save();
                manager.MatchParam();
                // Restart starts a new instance of the program and Shutdown ends this one, so the
                // saved layout is loaded fresh.
                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 添加新的界面布局项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_itemAdd_Click(object sender, RoutedEventArgs e) {
            var item = new GageTabItem();
            Items.Add(item);
        }

        private void button_itemEdit_Click(object sender, RoutedEventArgs e) {
            // Finds the TabItem that contains the clicked button; its Tag holds the GageTabItem to
            // edit.
            var tabitem = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (tabitem == null) { return; }
            int idx = Items.IndexOf(tabitem.Tag as GageTabItem);
            if (idx < 0) { return; }

            var wd = new WdGageTabItemConfig();
            wd.Init(Items, idx,manager.serviceNames);
            wd.Owner = COMMON.GetWindow(this);
            wd.ShowDialog();
        }

        private void button_itemDel_Click(object sender, RoutedEventArgs e) {
            // Handled stops the click from also reaching the containing tab.
            e.Handled = true;

            var tabitem = COMMON.GetParent<TabItem>(sender as DependencyObject);
            if (tabitem == null) { return; }
            int idx = Items.IndexOf(tabitem.Tag as GageTabItem);
            if (idx < 0) { return; }
            string txt = "设备页面将要被删除, 是否确定？";
            var result = MyMessageBox.Show(txt);
            if (result == true) {
                // Removing from Items raises CollectionChanged, which removes the tab at the same
                // index.
                Items.RemoveAt(idx);
            }
        }

        private void btnBackClick(object sender, RoutedEventArgs e) {
            var res = MyMessageBox.Show("将要退出编辑,是否保存,然后重启生效?");
            if (res == true) {
                layout.GageTabItems = Items.ToList();
                layout.Save();
                manager.MatchParam();
                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            }
            else {
                // Declining discards the working copy, since the layout was never changed.
                NavigationService.GoBack();
            }
        }
        #endregion
    }
}
