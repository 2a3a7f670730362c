/*
 * Builds a WPF context menu for a list of ClientSeqModel entries and passes each choice to the
 * owning ClientSeqControl. All items share one Click handler, which picks the action from the
 * clicked item's integer Tag and applies it to the list view's current selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace SymeRel
{
    public class ClientSeqContextMenu : ContextMenu
    {
        private ClientSeqControl _owner;
        private SharpLib.ListViewEx _listView;
        
        /// <summary>
        /// Tags 1 to 5 select the actions, but Edit is added before Add, so display order differs
        /// from tag order.
        /// </summary>
        public ClientSeqContextMenu(ClientSeqControl owner, SharpLib.ListViewEx listView)
        {
            _owner = owner;
            _listView = listView;

            var item1 = new MenuItem();
            item1.Header = "Добавить";
            item1.Click += new RoutedEventHandler(item_Click);
            item1.Tag = 1;

            var item2 = new MenuItem();
            item2.Header = "Редактировать";
            item2.Click += new RoutedEventHandler(item_Click);
            item2.Tag = 2;

            var item3 = new MenuItem();
            item3.Header = "Удалить";
            item3.Click += new RoutedEventHandler(item_Click);
            item3.Tag = 3;

            var item5 = new MenuItem();
            item5.Header = "Запустить";
            item5.Click += new RoutedEventHandler(item_Click);
            item5.Tag = 4;

            var item6 = new MenuItem();
            item6.Header = "Остановить";
            item6.Click += new RoutedEventHandler(item_Click);
            item6.Tag = 5;

            Items.Add(item2);
            Items.Add(item1);
            Items.Add(item3);
            Items.Add(new Separator());
            Items.Add(item5);
            Items.Add(item6);
        }

        private void item_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is unboxed straight to int, so every item wired to this handler must carry
            // an int Tag.
            int id = (int)(sender as MenuItem).Tag;

            // This is null when nothing is selected; only Edit checks it, and Edit uses just this
            // one item.
            var area = _listView.SelectedItem as ClientSeqModel;

            switch (id)
            {
                //добавить
                case 1:
                    _owner.Add();
                    break;
                   
                //редактировать
                case 2:
                    if (area != null) _owner.Edit(area);
                    break;

                //удалить
                case 3:
                    // The selection is copied into an ArrayList so the loop walks a snapshot, in
                    // case each Delete changes the live selection.
                    if (SharpLib.WindowMessageBox.ShowQuestion("Удалить?"))
                        foreach (ClientSeqModel item in new System.Collections.ArrayList(_listView.SelectedItems)) _owner.Delete(item);
                    break;

                //запустить
                case 4:
                    // Run and Stop walk the live selection directly; with nothing selected they do
                    // nothing.
                    foreach (ClientSeqModel item in _listView.SelectedItems) _owner.CliRun(item);
                    break;

                //остановить
                case 5:
                    foreach (ClientSeqModel item in _listView.SelectedItems) _owner.CliStop(item);
                    break;
            }
        }
    }
}
