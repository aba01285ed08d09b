/*
 * Shows a TimeSpan as whole milliseconds with group separators and parses such text back, so
 * "1,500" round-trips to 1.5 seconds in an English culture.
 */
using System;

namespace LANROTEC.ControlLibrary.Converter
{
    public class TimeSpan2msConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((TimeSpan)value).TotalMilliseconds.ToString("N0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = (string)value;
            int d;
            // Only whole milliseconds are accepted; group separators are allowed, but text with a
            // decimal point fails to parse.
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.NumberFormatInfo.CurrentInfo, out d))
            {
                // A millisecond is 10,000 ticks; the long literal keeps the product from
                // overflowing int.
                TimeSpan time = new TimeSpan(10000L * d);
                return time;
            }
            else
                return new TimeSpan(10000L * 1000);
        }
    }
}
