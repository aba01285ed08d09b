/*
 * Dialog for one chart tab. Properties bound to grid_graphTabItem are edited in place on the list
 * entry, while row and column counts are edited on a separate GraphTabItem_RC copy and reach the
 * entry only when apply is pressed. Previous and next move the entry within the shared list.
 */
using LANROTEC.ControlLibrary;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdGraphTabItemConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdGraphTabItemConfig : WindowBigClose
    {
        private ObservableCollection<MeGraphTabItem> Items;
        private int Idx;

        /// <summary>
        /// Holds the pending row and column counts, so editing them does not reshape the tab until
        /// apply.
        /// </summary>
        GraphTabItem_RC ItemRC;

        public WdGraphTabItemConfig()
        {
            InitializeComponent();
        }

        public void Init(ObservableCollection<MeGraphTabItem> items, int idx)
        {
            this.Items = items;
            this.Idx = idx;
            ItemRC = new GraphTabItem_RC();
            ItemRC.ColCnt = Items[Idx].ColCnt;
            ItemRC.RowCnt = Items[Idx].RowCnt;

            this.grid_graphTabItem.DataContext = Items[Idx];
            this.grid_RC.DataContext = ItemRC;
        }

        private void button_pre_Click(object sender, RoutedEventArgs e)
        {
            if (Idx > 0)
            {
                // Idx follows the moved entry. On the list shared with PgMainEditGraph, the move
                // also reorders the tabs.
                Items.Move(Idx, Idx - 1);
                Idx--;
            }
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            if (Idx < Items.Count() - 1)
            {
                Items.Move(Idx, Idx + 1);
                Idx++;
            }
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Applies the pending counts through RefreshRC; the window stays open afterwards.
            Items[Idx].RefreshRC(ItemRC.RowCnt, ItemRC.ColCnt);
        }
    }
}
