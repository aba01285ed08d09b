using System;
using System.Globalization;
using System.Windows.Data;

namespace LANROTEC.ControlLibrary.Converter
{
    /// <summary>
    /// Bool值反转转换器
    /// </summary>
    public class BoolReverseConverter : IValueConverter
    {
        /// <summary>
        /// 将bool类型反转并返回
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value throws on this cast.
            bool v = (bool)value;
            return !v;
        }

        /// <summary>
        /// 将bool类型反转并返回
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same inversion as Convert, so the converter works for two-way bindings.
            bool v = (bool)value;
            return !v;
        }
    }
}
