/*
 * Two one-way WPF value converters used with text edit controls; ConvertBack throws in both.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SharpLib
{
    //----------------------------------------------------------

    public class PasswordVisibleConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            TextEditFilter v = (TextEditFilter)value;

            String s;

            // No parameter counts as "0": visible unless the filter is Password. Any other string
            // parameter inverts this, e.g. "1" shows the element only for Password. Hidden keeps
            // the element's layout space.
            if (parameter == null)
                s = "0";
            else
                s = (String)parameter;

            if (s == "0")
            {
                if (v == TextEditFilter.Password)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
            else
            {
                if (v == TextEditFilter.Password)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    //----------------------------------------------------------

    public class HeightMinusConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed double, or this cast throws.
            Double v = (Double)value;
            const Double d = 6.0;

            // Subtracts 6 from sizes of at least 6, so 20 becomes 14; smaller values such as 4
            // come back unchanged instead of going negative.
            if (v < d)
            {
                return value;
            }
            else
            {
                return v - d;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
