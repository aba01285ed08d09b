/*
 * Displays a TimeSpan as "mm:ss" when it is at most one hour, or in full TimeSpan form when
 * longer. Edited text is read back in one of three formats, with a fixed fallback when none of
 * them applies.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.ControlLibrary.Converter
{
    public class TimeSpan2MinSecConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var time = (TimeSpan)value;
            if (time.TotalHours > 1)
            {
                return time.ToString();
            }
            else
            {
                // Only the minute and second components are shown, so 90.7 seconds reads "01:30".
                return time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = (string)value;
            double d;
            // Input is read as mm:ss, as the full TimeSpan string, or as decimal minutes.
            string[] parts = text == null ? new string[0] : text.Split(':');
            int m, s;
            if (parts.Length == 2 && int.TryParse(parts[0], out m) && int.TryParse(parts[1], out s))
            {
                // The constructor carries overflowing seconds into minutes, so "5:75" becomes 6
                // minutes 15 seconds.
                return new TimeSpan(0, m, s);
            }
            TimeSpan full;
            if (parts.Length > 2 && TimeSpan.TryParse(text, out full))
            {
                return full;
            }
            if (double.TryParse(text, out d))
            {
                TimeSpan time = new TimeSpan((long)(10000 * 1000 * 60 * d));
                return time;
            }
            else
                return new TimeSpan(10000L * 1000 * 480);//480
        }
    }
}
