using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// Список с сортировкой по щелчку на заголовке столбца: Sorter сравнивает строки по имени
    /// столбца (ListViewExColumn.Name), повторный щелчок меняет направление.
    /// </summary>
    public class ListViewEx : ListView
    {
        private ListViewExSorter _sorter;

        public ListViewExSorter Sorter
        {
            get { return _sorter; }
            set { _sorter = value; }
        }

        public ListViewEx()
        {
            // Header clicks bubble up from every column to this one handler on the list.
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClick));
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
            // The filler header to the right of the last column has no Column. It is ignored, as
            // are headers of columns that are not ListViewExColumn.
            ListViewExColumn column = (header == null) ? null : header.Column as ListViewExColumn;
            if (_sorter == null || column == null) return;

            // A click on the same column while ascending switches to descending; a new column, or
            // one already descending, starts ascending.
            if (_sorter.ColumnName == column.Name && _sorter.Direction == ListSortDirection.Ascending)
            {
                _sorter.Direction = ListSortDirection.Descending;
            }
            else
            {
                _sorter.Direction = ListSortDirection.Ascending;
            }
            _sorter.ColumnName = column.Name;

            // Only a ListCollectionView supports CustomSort; any other view stays unsorted.
            ListCollectionView view = CollectionViewSource.GetDefaultView(ItemsSource) as ListCollectionView;
            if (view != null) view.CustomSort = _sorter;
        }

        /// <summary>
        /// Перерисовать строки после изменения элементов на месте.
        /// </summary>
        public void Refresh()
        {
            Items.Refresh();
        }

        public void SelectedAll()
        {
            SelectAll();
        }
    }
}
