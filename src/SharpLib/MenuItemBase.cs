/*
 * Menu item built in one call from a header, an optional click handler and a Tag payload; the
 * shorter constructors chain to the three-argument one with nulls, and Add and AddSeparator fill
 * the submenu.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Пункт меню: заголовок, обработчик (может отсутствовать) и данные в Tag.
    /// </summary>
    public class MenuItemBase : MenuItem
    {
        public MenuItemBase(string header)
            : this(header, null, null)
        {
        }

        public MenuItemBase(string header, RoutedEventHandler click)
            : this(header, click, null)
        {
        }

        public MenuItemBase(string header, RoutedEventHandler click, object tag)
        {
            Header = header;
            Tag = tag;
            // A null handler is skipped, leaving an item with no click action.
            if (click != null) Click += click;
        }

        public void Add(MenuItem item)
        {
            Items.Add(item);
        }

        public void AddSeparator()
        {
            Items.Add(new Separator());
        }
    }
}
