/*
 * A WPF user control that shows an air-ring chart and lets the user drag across it to select a
 * contiguous range of bolt numbers. Unity calls Init after construction, which builds the view
 * model from three services and binds it. Mouse down, move and up on the chart each snap the
 * cursor to the nearest point of the first series along X. Each then writes the start and width of
 * the range into the view model. The fields isDown, xBegin and xEnd carry the drag between
 * handlers, so moves count only between a successful down and the next up.
 */
namespace LANROTEC.ZALBETO.UI.Client.UiModule
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using LANROTEC.ZALBETO.IService;
    using LiveCharts.Helpers;
    using LiveCharts.Wpf;
    using Unity;

    public partial class AirRingGraph : UserControl
    {
        /// <summary>
        /// Kept so the info button can resolve the setup page later.
        /// </summary>
        private IUnityContainer container;

        private bool isDown = false;

        private AirRingGraphVm viewModel;

        private double xBegin;

        private double xEnd;

        public AirRingGraph()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Unity runs this after the constructor, and until then the view model and container are
        /// null.
        /// </summary>
        [InjectionMethod]
        public void Init(IUnityContainer container, IFeedbackHeatService feedback, IHeatBufService heatBuf, IHeatCellService heatCell)
        {
            this.container = container;
            this.viewModel = new AirRingGraphVm();
            this.viewModel.Init(feedback, heatBuf, heatCell, this.btnClearH);
            this.DataContext = this.viewModel;
        }

        private void btnInfoClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PgSetup p = this.container.Resolve<PgSetup>();
            MultiLayout.LanrotecLayoutManager.NavigationService.Navigate(p);
        }

        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.isDown) return;

            AirRingGraphVm vm = this.viewModel;
            CartesianChart chart = (CartesianChart)sender;
            System.Windows.Point p1 = e.GetPosition(chart);
            // Turns the pixel position into chart values on the first X and Y axes.
            System.Windows.Point p = chart.ConvertToChartValues(p1, 0, 0);
            var series = chart.Series[0];
            var pt = series.ClosestPointTo(p.X, LiveCharts.AxisOrientation.X);
            if (pt == null) return;

            this.xEnd = pt.X;
            // The lower end is the start and the width is inclusive: begin 7, end 4 gives
            // SelectBoltNo 4 and width 4.
            vm.SelectBoltNo = (int)Math.Min(this.xBegin, this.xEnd);
            vm.SelectBoltNoWidth = (int)Math.Abs(this.xEnd - this.xBegin) + 1;
        }

        private void UIElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isDown = true;
            AirRingGraphVm vm = this.viewModel;
            CartesianChart chart = (CartesianChart)sender;
            System.Windows.Point p1 = e.GetPosition(chart);
            System.Windows.Point p = chart.ConvertToChartValues(p1, 0, 0);
            var series = chart.Series[0];
            var pt = series.ClosestPointTo(p.X, LiveCharts.AxisOrientation.X);
            // With no nearest point, the drag is cancelled so later moves do nothing.
            if (pt == null)
            {
                this.isDown = false;
                return;
            }

            this.xBegin = pt.X;
            this.xEnd = this.xBegin;
            vm.SelectBoltNo = (int)Math.Min(this.xBegin, this.xEnd);
            // A click with no movement selects a single bolt.
            vm.SelectBoltNoWidth = 1;
        }

        private void UIElement_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so the drag ends even when no point is found and the last selection
            // stays.
            this.isDown = false;
            AirRingGraphVm vm = this.viewModel;
            CartesianChart chart = (CartesianChart)sender;
            System.Windows.Point p1 = e.GetPosition(chart);
            System.Windows.Point p = chart.ConvertToChartValues(p1, 0, 0);
            var series = chart.Series[0];
            var pt = series.ClosestPointTo(p.X, LiveCharts.AxisOrientation.X);
            if (pt == null) return;

            this.xEnd = pt.X;
            vm.SelectBoltNo = (int)Math.Min(this.xBegin, this.xEnd);
            vm.SelectBoltNoWidth = (int)Math.Abs(this.xEnd - this.xBegin) + 1;
        }
    }
}
