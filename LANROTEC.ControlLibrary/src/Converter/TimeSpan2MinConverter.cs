/*
 * Shows a TimeSpan as minutes with one decimal, so 90 seconds reads "1.5", and turns edited minute
 * text back into a TimeSpan.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.ControlLibrary.Converter
{
    public class TimeSpan2MinConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((TimeSpan)value).TotalMinutes.ToString("N1");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = (string)value;
            double d;
            if (double.TryParse(text, out d))
            {
                // One minute is 600,000,000 ticks, so "2.5" gives 1.5 billion ticks.
                TimeSpan time = new TimeSpan((long)(10000 * 1000 * 60 * d));
                return time;
            }
            else
                return new TimeSpan(10000L * 1000 * 480);//480
        }
    }
}
