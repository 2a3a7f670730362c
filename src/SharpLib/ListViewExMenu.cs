/*
 * Builds a context menu for a list with one item that empties the given item collection when
 * clicked; the owner list view is only stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
  {
  public class ListViewExMenu<T> : ContextMenuBase
    {
    public ListViewExMenu(ListViewEx owner, GuiList<T> items)
      {
      _owner = owner;
      _items = items;
      MenuItemBase item = new MenuItemBase("Очистить", OnClickClear);
      Add(item);
      }
    void OnClickClear(object sender, RoutedEventArgs e)
      {
      _items.Clear();
      }
    ListViewEx _owner;
    GuiList<T> _items;
    }
  }
