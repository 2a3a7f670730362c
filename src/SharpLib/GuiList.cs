using System.Collections.ObjectModel;

namespace SharpLib
{
    /// <summary>
    /// Список, который отображают элементы окна.
    /// </summary>
    public class GuiList<T> : ObservableCollection<T>
    {
    }
}
