/*
 * WPF element that draws a ring chart. Every dependency property is registered with AffectsRender
 * and every change to Values calls InvalidateVisual, so any change triggers a redraw. OnRender
 * always draws two dashed tolerance circles. When there is valid data it also draws a closed
 * outline whose radius encodes each value's relative deviation from the mean of the non-NaN
 * values, with the mean at half the radius.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client.UiModule
{
    /// <summary>
    /// 环形图: 每个螺栓一个扇区, 厚度离均值的偏差画在圆周上; 虚线圈是公差
    /// </summary>
    public class PolarChart : FrameworkElement, IPolarChart
    {
        public static readonly DependencyProperty BoltCntProperty = Register(nameof(BoltCnt), typeof(int), 88);
        public static readonly DependencyProperty MPIsRightProperty = Register(nameof(MPIsRight), typeof(bool), true);
        public static readonly DependencyProperty OrgBoltNoProperty = Register(nameof(OrgBoltNo), typeof(int), 1);
        public static readonly DependencyProperty TolerancePercentProperty = Register(nameof(TolerancePercent), typeof(double), 0.05);
        public static readonly DependencyProperty YRangePercentProperty = Register(nameof(YRangePercent), typeof(double), 3.0);

        static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(PolarChart), new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public int BoltCnt { get => (int)GetValue(BoltCntProperty); set => SetValue(BoltCntProperty, value); }
        public bool MPIsRight { get => (bool)GetValue(MPIsRightProperty); set => SetValue(MPIsRightProperty, value); }
        public int OrgBoltNo { get => (int)GetValue(OrgBoltNoProperty); set => SetValue(OrgBoltNoProperty, value); }
        public double TolerancePercent { get => (double)GetValue(TolerancePercentProperty); set => SetValue(TolerancePercentProperty, value); }
        public double YRangePercent { get => (double)GetValue(YRangePercentProperty); set => SetValue(YRangePercentProperty, value); }

        ObservableCollection<double> values;
        public ObservableCollection<double> Values
        {
            get { return values; }
            set
            {
                if (values != null) values.CollectionChanged -= Values_CollectionChanged;
                values = value;
                if (values != null) values.CollectionChanged += Values_CollectionChanged;
                InvalidateVisual();
            }
        }

        void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Uses 80% of half the smaller side, which leaves a margin around the outline.
            double r = Math.Min(ActualWidth, ActualHeight) / 2 * 0.8;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            //半径的一半是均值, 外圈是均值 + TolerancePercent * YRangePercent
            double range = TolerancePercent * YRangePercent;
            var pen = new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dash };
            // The rings sit at 0.5 ± 0.5/YRangePercent of r; with the defaults 0.05 and 3.0, range
            // is 0.15 and the rings fall at about 0.333 and 0.667.
            foreach (double k in new[] { 0.5 - 0.5 * TolerancePercent / range, 0.5 + 0.5 * TolerancePercent / range })
                dc.DrawEllipse(null, pen, center, r * k, r * k);
            // The rings are drawn before this check, so they show even without data or with a
            // non-positive range.
            if (values == null || values.Count == 0 || range <= 0)
                return;
            var valid = values.Where(v => !double.IsNaN(v));
            if (!valid.Any())
                return;
            double avg = valid.Average();
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                bool first = true;
                for (int i = 0; i < values.Count; i++)
                {
                    if (double.IsNaN(values[i]))
                        continue;
                    // Relative deviation divided by range and clamped to 0..1: avg 100 and value
                    // 105 give 0.5 + 0.5 × 0.05 / 0.15 ≈ 0.667, on the outer ring, and values
                    // above 115 clip to the edge.
                    double k = Math.Max(0, Math.Min(1, 0.5 + 0.5 * (values[i] - avg) / avg / range));
                    // Index 0 is at the top, and later indices go clockwise on screen when
                    // MPIsRight is true, counterclockwise otherwise.
                    double angle = 2 * Math.PI * i / values.Count * (MPIsRight ? 1 : -1);
                    var p = new Point(center.X + r * k * Math.Sin(angle), center.Y - r * k * Math.Cos(angle));
                    // NaN entries are skipped, so their neighbours are joined directly; the figure
                    // is unfilled and closed, which links the last point back to the first.
                    if (first) ctx.BeginFigure(p, false, true);
                    else ctx.LineTo(p, true, false);
                    first = false;
                }
            }
            dc.DrawGeometry(null, new Pen(Brushes.RoyalBlue, 2), geometry);
        }
    }
}
