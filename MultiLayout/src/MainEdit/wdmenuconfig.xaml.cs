/*
 * Dialog for one component in a list shared with its caller. Init binds to the component at the
 * given index and fills the service-name combo box. Idx follows that component as the arrow
 * buttons move it. Removal takes it out of the list after confirmation and closes the dialog.
 */
using LANROTEC.ControlLibrary;
using MultiLayout.UiModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdMenuConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdMenuConfig : WindowBigClose
    {
        ObservableCollection<MeLanrotecComponent> Items;
        MeLanrotecComponent component;
        int Idx = 0;
        public WdMenuConfig()
        {
            InitializeComponent();
        }
        public void Init(ObservableCollection<MeLanrotecComponent> items, int idx, List<string> serviceNames)
        {
            this.Items = items;
            this.Idx = idx;
            this.component = Items[idx];
            cbServiceNames.ItemsSource = serviceNames;
            this.DataContext = component;
        }
        #region right
        private void btnNextClick(object sender, RoutedEventArgs e)
        {
            // It moves only while it is not last; with three items and Idx 2, nothing happens.
            // Move raises CollectionChanged, so a page watching the list can reorder its view.
            if (Idx < Items.Count() - 1)
            {
                Items.Move(Idx, Idx + 1);
                Idx++;
            }
        }
        private void btnPreClick(object sender, RoutedEventArgs e)
        {
            if (Idx > 0)
            {
                Items.Move(Idx, Idx - 1);
                Idx--;
            }
        }
        #endregion
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoveClick(object sender, RoutedEventArgs e)
        {
            var ret = MyMessageBox.Show("组件将要被删除,是否确定?");
            // Closing after removal keeps the dialog from editing a component that is no longer in
            // the list.
            if (ret == true)
            {
                this.Items.Remove(this.component);
                this.Close();
            }
        }
    }
}
