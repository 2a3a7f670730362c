using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Контекстное меню с добавлением пунктов и разделителей.
    /// </summary>
    public class ContextMenuBase : ContextMenu
    {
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
