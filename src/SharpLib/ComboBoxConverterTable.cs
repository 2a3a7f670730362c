using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Значения выпадающего списка и их тексты; позиция в списке - индекс выбранного элемента.
    /// </summary>
    public class ComboBoxConverterTable<T>
    {
        private List<T> _values = new List<T>();
        private List<string> _texts = new List<string>();

        /// <summary>
        /// Тексты для ItemsSource.
        /// </summary>
        public IEnumerable<string> Items
        {
            get { return _texts; }
        }

        public void Add(T value, string text)
        {
            _values.Add(value);
            _texts.Add(text);
        }

        public T IndexToValue(int index)
        {
            return _values[index];
        }

        /// <summary>
        /// -1 - значения нет в таблице.
        /// </summary>
        public int ValueToIndex(T value)
        {
            return _values.IndexOf(value);
        }
    }
}
