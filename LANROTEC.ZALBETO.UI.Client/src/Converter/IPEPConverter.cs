/*
 * Converts IPEndPoint values to strings for WPF bindings and back, handing parsing to
 * Misc.StringConverter.ToIPEndPoint.
 */
using System;
using System.Net;
using System.Windows.Data;

namespace LANROTEC.ZALBETO.UI.Client.Converter {
    public class IPEPConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A value of another type throws InvalidCastException here, and null passes the cast
            // but fails at ToString.
            IPEndPoint ipep = (IPEndPoint)value;
            return ipep.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            String s = (String)value;
            return Misc.StringConverter.ToIPEndPoint(s);
        }
    }
}
