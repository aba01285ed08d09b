/*
 * One-way WPF converter from a STABILITY value to the status text shown to the operator.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LANROTEC.ZALBETO.Common;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// STABILITY → 显示的文字
    /// </summary>
    public class StableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((STABILITY)value)
            {
                case STABILITY.OK_CORREL: return "稳定";
                case STABILITY.OK_HEAT_AND_THICK_CORREL: return "稳定, 加热与厚度相关";
                case STABILITY.ERROR_NO_ARRIVE: return "加热还没有到达";
                case STABILITY.ERROR_POSITION_NOTSURE: return "位置不确定";
                case STABILITY.ERROR_SIGMA_OVERSIZE: return "厚度偏差太大";
                case STABILITY.ERROR_ROTATE_CHANGED: return "旋转改变了";
                case STABILITY.ERROR_THICK_CHANGED: return "厚度变化了";
                case STABILITY.ERROR_PARAM_CHANGED: return "参数改变了";
                case STABILITY.ERROR_CORREL: return "加热与厚度不相关";
                // IDLE and any value not listed above fall through to this text.
                default: return "等待";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text cannot be turned back into a STABILITY, so bindings using this must be one-way.
            throw new NotSupportedException();
        }
    }
}
