// Stand-in for the WPF chart library (LiveCharts / LiveCharts.Wpf), which no registry serves. It draws
// nothing: the chart, its series and their values hold what the client code puts in them, and the
// mappers keep the functions that turn a value into a point.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using LiveCharts.Configurations;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }

        public void AddRange(IEnumerable<T> values)
        {
            foreach (var v in values)
                Add(v);
        }
    }

    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    public enum AxisOrientation
    {
        X,
        Y
    }

    public class ChartPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Configurations
{
    public interface IPointMapper
    {
        ChartPoint Map(object value, int index);
    }

    /// <summary>
    /// 值 → 点
    /// </summary>
    public class CartesianMapper<T> : IPointMapper
    {
        Func<T, int, double> x = (v, i) => i;
        Func<T, int, double> y = (v, i) => 0;

        public Func<T, int, object> FillFunc { get; private set; }

        public CartesianMapper<T> X(Func<T, double> f) { x = (v, i) => f(v); return this; }
        public CartesianMapper<T> X(Func<T, int, double> f) { x = f; return this; }
        public CartesianMapper<T> Y(Func<T, double> f) { y = (v, i) => f(v); return this; }
        public CartesianMapper<T> Y(Func<T, int, double> f) { y = f; return this; }
        public CartesianMapper<T> Fill(Func<T, object> f) { FillFunc = (v, i) => f(v); return this; }
        public CartesianMapper<T> Fill(Func<T, int, object> f) { FillFunc = f; return this; }

        /// <summary>
        /// Only X and Y are computed here. The function set through Fill is kept but never applied,
        /// since this stub draws nothing, whereas LiveCharts uses it to colour each point.
        /// </summary>
        public ChartPoint Map(object value, int index)
        {
            return new ChartPoint() { X = x((T)value, index), Y = y((T)value, index) };
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Helpers
{
    public static class Extentions
    {
        /// <summary>
        /// 序列中 X (或 Y) 最接近 value 的点, 没有点返回 null
        /// </summary>
        public static ChartPoint ClosestPointTo(this Wpf.Series series, double value, AxisOrientation orientation)
        {
            return series.Points()
                .OrderBy(p => Math.Abs((orientation == AxisOrientation.X ? p.X : p.Y) - value))
                .FirstOrDefault();
        }
    }
}

namespace LiveCharts.Wpf
{
    public class Series : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IChartValues), typeof(Series));

        public static readonly DependencyProperty ConfigurationProperty =
            DependencyProperty.Register(nameof(Configuration), typeof(object), typeof(Series));

        public string Title { get; set; }

        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public object Configuration
        {
            get { return GetValue(ConfigurationProperty); }
            set { SetValue(ConfigurationProperty, value); }
        }
        public double StrokeThickness { get; set; }
        public Brush Stroke { get; set; }
        public Brush Fill { get; set; }
        public Geometry PointGeometry { get; set; }

        /// <summary>
        /// 值经过 Configuration 得到的点
        /// </summary>
        public IEnumerable<ChartPoint> Points()
        {
            var mapper = Configuration as IPointMapper;
            if (Values == null || mapper == null)
                return Enumerable.Empty<ChartPoint>();
            return Values.Cast<object>().Select((v, i) => mapper.Map(v, i)).ToList();
        }
    }

    public class LineSeries : Series
    {
        public double LineSmoothness { get; set; }
        public double PointGeometrySize { get; set; }
    }

    /// <summary>
    /// 柱状图, 柱从 YAxisCrossing 开始
    /// </summary>
    public class Column2Series : Series
    {
        public static readonly DependencyProperty YAxisCrossingProperty =
            DependencyProperty.Register(nameof(YAxisCrossing), typeof(double), typeof(Column2Series));

        public double YAxisCrossing
        {
            get { return (double)GetValue(YAxisCrossingProperty); }
            set { SetValue(YAxisCrossingProperty, value); }
        }
    }

    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(new SeriesCollection()));

        /// <summary>
        /// 每个图自己的序列; XAML 里写的序列绑定到图的 DataContext
        /// </summary>
        public CartesianChart()
        {
            var series = new SeriesCollection();
            series.CollectionChanged += (s, e) =>
            {
                foreach (Series item in e.NewItems ?? new Series[0])
                    item.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
            };
            Series = series;
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }
    }

    public static class Extentions
    {
        /// <summary>
        /// 控件上的位置 → 图的值: X 按第一个序列的点的 X 范围, Y 按 Y 范围
        /// </summary>
        public static Point ConvertToChartValues(this CartesianChart chart, Point screenPoint, int axisX, int axisY)
        {
            // In this stub axisX and axisY are ignored, and the scale comes from the smallest and
            // largest X and Y of every series' mapped points, spread over the whole control size.
            // LiveCharts converts through the chosen axes' current ranges and the chart's drawing
            // area. With no points, or a control without size, the screen point comes back
            // unchanged.
            var points = chart.Series.SelectMany(s => s.Points()).ToList();
            if (points.Count == 0 || chart.ActualWidth <= 0 || chart.ActualHeight <= 0)
                return screenPoint;
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            return new Point(
                minX + (maxX - minX) * screenPoint.X / chart.ActualWidth,
                maxY - (maxY - minY) * screenPoint.Y / chart.ActualHeight);
        }
    }
}
