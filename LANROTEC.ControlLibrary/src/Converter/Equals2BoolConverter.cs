/*
 * Maps a bound value to true when it equals the converter parameter, and maps true back to that
 * parameter, so a checked control can write one fixed value to its source.
 */
using System;
using System.Windows.Data;

namespace LANROTEC.ControlLibrary.Converter
{
    public class Equals2BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            // Runtime types must match exactly: value 2 (int) with parameter "2" (string) yields
            // false without calling Equals.
            Type r = value.GetType();
            Type p = parameter.GetType();

            // 两个类型必须是一致的，否则ConvertBack()可能会出现异常
            if (p.Equals(r))
            {
                if (value.Equals(parameter))
                    return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
            {
                return parameter;
            }
            else
            {
                return Binding.DoNothing;
                // ConvertBack()使用顺序在Convert()之后，Convert()返回false时
                // ConvertBack()返回null会导致该属性的Set方法被调用
                // 如果判断的属性有sender参数，会触发不可预知的效果
            }
        }
    }
}
