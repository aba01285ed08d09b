/*
 * Dialog that edits one MeLanrotecComponent in place through its DataContext and can move that
 * entry earlier or later in its list.
 */
using LANROTEC.ControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdDynAreaConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdDynAreaConfig :WindowBigClose
    {
        private ObservableCollection<MeLanrotecComponent> Items;
        private int Idx;
        public WdDynAreaConfig()
        {
            InitializeComponent();
        }

        public void Init(ObservableCollection<MeLanrotecComponent> items, int idx, List<string> serviceNames)
        {
            this.Items = items;
            this.Idx = idx;
            this.cbServiceNames.ItemsSource = serviceNames;
            // Bound directly to the list entry, so edits apply immediately without an apply step.
            this.DataContext = Items[idx];
        }

        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            if (Idx < Items.Count() - 1)
            {
                // Moves the edited entry one place later and lets Idx follow it, so Idx keeps
                // pointing at the same object; on the last entry nothing happens. With 3 entries
                // and Idx 1, the entry moves to index 2 and Idx becomes 2.
                Items.Move(Idx, Idx + 1);
                Idx++;
            }
        }

        private void button_pre_Click(object sender, RoutedEventArgs e)
        {
            if (Idx > 0)
            {
                // The mirror of next; nothing moves at index 0.
                Items.Move(Idx, Idx - 1);
                Idx--;
            }
        }
    }
}
