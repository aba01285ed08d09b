/*
 * WPF converter between an int array and comma-separated text, for two-way bindings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LANROTEC.ZALBETO.UI.Client.Converter
{
    /// <summary>
    /// int[] ↔ 文字, 如 2,5,8,5,2
    /// </summary>
    public class IntArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null array shows as empty text.
            return value == null ? "" : string.Join(",", (int[])value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Empty entries are dropped, so "2,,5," gives [2,5], and int.Parse accepts spaces
                // around each number.
                return ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            }
            catch (FormatException)
            {
                // Returning UnsetValue makes the binding leave the source unchanged on bad text.
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
