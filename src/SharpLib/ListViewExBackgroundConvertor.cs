/*
 * Picks a row background: when the first bound value is true, even-positioned list view items get
 * a pale blue brush and odd ones white; otherwise every row is white.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SharpLib
  {
  sealed class ListViewExBackgroundConvertor : IMultiValueConverter
    {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
      if ((bool)values[0])
        {
        ListViewItem item = (ListViewItem)values[1];
        ListView lv = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
        // The position comes from the owning list view's container generator, so index 0 is pale,
        // 1 white, 2 pale again.
        int n = lv.ItemContainerGenerator.IndexFromContainer(item);
        if (n % 2 == 0)
          return _lightBlueBrush;
        else
          return Brushes.White;
        }
      else
        {
        return Brushes.White;
        }
      }
    /// <summary>
    /// Only the forward conversion is supported.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
      {
      throw new NotSupportedException();
      }
    SolidColorBrush _lightBlueBrush = new SolidColorBrush(Color.FromArgb(255, 240, 245, 255));
    }
  }
