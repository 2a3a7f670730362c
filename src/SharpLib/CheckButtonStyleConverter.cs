using System;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// Converts the checkpoint view properties to the correct Style
    /// </summary>
    public class CheckButtonStyleConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the views selection to the correct style
        /// </summary>
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the element whose resources are searched, and values[1] is the chosen
            // CheckButtonView.
            System.Windows.FrameworkElement element = values[0] as System.Windows.FrameworkElement;
            if (values[1] != null && values[1] is CheckButtonView)
            {
                switch ((CheckButtonView)values[1])
                {
                    case CheckButtonView.Square:
                        // TryFindResource returns null when the key is not found in scope, and
                        // that null becomes the result.
                        return (System.Windows.Style)element.TryFindResource("PlusMinusSquareStyle");
                    case CheckButtonView.Circle:
                        return (System.Windows.Style)element.TryFindResource("PlusMinusCircleStyle");
                    default:
                        break;
                }
            }           
            // For any other value, the element keeps its current style.
            return element.Style;            
        }

        /// <summary>
        /// Back conversion is not supported
        /// </summary>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is meant only for one-way bindings.
            throw new NotSupportedException();
        }
    }
}
