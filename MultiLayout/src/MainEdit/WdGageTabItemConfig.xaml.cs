/*
 * Dialog for one GageTabItem, bound as DataContext, whose previous and next buttons move that item
 * within the shared collection. Each Move raises CollectionChanged, so the tab control in
 * PgMainEditGage follows. Idx tracks the item's current position, while DataContext stays on the
 * same object.
 */
namespace MultiLayout.MainEdit {
    using LANROTEC.ControlLibrary;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// WdGageTabItemConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdGageTabItemConfig : WindowBigClose {
        private ObservableCollection<GageTabItem> Items;
        private int Idx;
        public WdGageTabItemConfig() {
            InitializeComponent();
        }

        public void Init(ObservableCollection<GageTabItem> items, int idx, List<string> serviceNames) {
            Items = items;
            Idx = idx;
            cbServiceNames.ItemsSource = serviceNames;
            DataContext = Items[Idx];
        }

        private void button_pre_Click(object sender, RoutedEventArgs e) {
            // At the first position nothing moves; e.g. Idx 2 moves to 1 and Idx becomes 1.
            if (Idx > 0) {
                Items.Move(Idx, Idx - 1);
                Idx--;
            }
        }

        private void button_next_Click(object sender, RoutedEventArgs e) {
            // The last valid index is Count-1; with three items, Idx 2 stays put.
            if (Idx < Items.Count() - 1) {
                Items.Move(Idx, Idx + 1);
                Idx++;
            }
        }
    }
}
