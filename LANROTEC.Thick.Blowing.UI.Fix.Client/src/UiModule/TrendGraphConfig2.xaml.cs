/*
 * Dialog for configuring a trend graph and browsing its data. The window binds to the graph's
 * parameter object, while grid_trend binds to the live view model, so edits and navigation act on
 * the objects the hosting graph shows. Init must run before any button is used, because every
 * handler dereferences the fields it sets.
 */
using LANROTEC.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// TrendGraphConfig2.xaml 的交互逻辑
    /// </summary>
    public partial class TrendGraphConfig2 : WindowBigClose
    {
        TrendGraphItemParam2 graphparam = null;
        TrendGraphVm2 trendGraphVm2 = null;

        public TrendGraphConfig2()
        {
            InitializeComponent();
        }
        public void Init(TrendGraphItemParam2 graphparam, TrendGraphVm2 trendGraphVm2)
        {
            this.graphparam = graphparam;
            this.trendGraphVm2 = trendGraphVm2;
            DataContext = graphparam;
            grid_trend.DataContext = trendGraphVm2;
        }

        private void btnPreClick(object sender, RoutedEventArgs e)
        {
            trendGraphVm2.PreView();
        }

        private void btnNextClick(object sender, RoutedEventArgs e)
        {
            trendGraphVm2.NextView();
        }
        
        /// <summary>
        /// Saves the whole shared TrendGraphParam2s collection, which holds this graph's parameter
        /// object as edited through the window's bindings.
        /// </summary>
        private void btnOkClick(object sender, RoutedEventArgs e)
        {
            TrendGraphParam2s.Current.Save();
        }

        private void btnNewestClick(object sender, RoutedEventArgs e)
        {
            trendGraphVm2.ToNewest();
        }

        private void btnSearchClick(object sender, RoutedEventArgs e)
        {
            // Text that does not parse as a date is ignored without feedback, and no search runs.
            if (!System.DateTime.TryParse(textBox_time.Text, out System.DateTime time))
            {
                return;
            }
            trendGraphVm2.Seatch(time);
        }
    }
}
