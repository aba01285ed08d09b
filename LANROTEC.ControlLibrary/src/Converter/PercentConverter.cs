/*
 * Converts a fraction to a percentage string for WPF bindings and back, so 0.125 shows as "12.5"
 * and typing "12.5" stores 0.125.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.ControlLibrary.Converter
{
    internal class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d = (double)value;
            return (d * 100).ToString("F1");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d = 0;
            // Null or unreadable text yields the int 0, not a double.
            if (double.TryParse(value as string, out d))
            {
                return d / 100;
            }
            else
                return 0;
        }
    }
}
