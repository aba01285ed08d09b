/*
 * Shows a TimeSpan as whole seconds and parses edited seconds, fractions allowed, back into a
 * TimeSpan.
 */
using System;

namespace LANROTEC.ControlLibrary.Converter
{
    public class TimeSpan2SecConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "N0" rounds and groups digits, so 1.6 seconds shows as "2" and 3600 seconds as
            // "3,600" in an English culture.
            return ((TimeSpan)value).TotalSeconds.ToString("N0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = (string)value;
            double d;
            if (double.TryParse(text, out d))
            {
                TimeSpan time = TimeSpan.FromSeconds(d);
                return time;
            }
            else
                return TimeSpan.FromSeconds(4);
        }
    }
}
