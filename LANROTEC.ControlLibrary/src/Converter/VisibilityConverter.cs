/*
 * Maps a bool to a WPF Visibility. The converter parameter chooses which bool value means visible,
 * and whether the other state keeps its layout space (Hidden) or gives it up (Collapsed).
 */
using System;
using System.Windows;

namespace LANROTEC.ControlLibrary.Converter
{
    public class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a bool; any other type makes the cast throw.
            bool visible = (bool)value;
            string option = null;
            // A non-string parameter becomes null and takes the default branch.
            if (parameter != null)
                option = parameter as string;
            if (option == "Collapsed")
            {
                if (visible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else if (option == "HiddenWhenTrue")
            {
                if (!visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            else if (option == "CollapsedWhenTrue")
            {
                if (!visible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                // With no parameter or an unknown one, true shows the element and false hides it
                // while keeping its space.
                if (visible)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since writing back throws.
            throw new NotImplementedException();
        }
    }
}
