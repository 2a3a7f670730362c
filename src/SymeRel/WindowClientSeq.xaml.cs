/*
 * Edits a client sequence made of connection settings and a list of timed items, and keeps a
 * ClientSeqModel in step with the dialog's controls through the Model property. The list view is
 * bound to the model's Items collection, so add, edit and delete change that collection in place.
 * After each change, UpdateStartTimeItems recomputes every item's Start. The OK handler checks the
 * login and, when repeat is on, that the sequence takes some time before it closes the dialog with
 * a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SharpLib;

namespace SymeRel
{
    public partial class WindowClientSeq
    {
        /// <summary>
        /// Replaced by the Model setter; until then it is the empty model created in the
        /// constructor.
        /// </summary>
        private ClientSeqModel _model;

        /// <summary>
        /// Index 0 of the repeat combo means true; IsRandom uses the reverse mapping, where index 1
        /// means true.
        /// </summary>
        public bool Repeat
        {
            get { return PART_commboBoxRepeat.SelectedIndex == 0; }
            set { PART_commboBoxRepeat.SelectedIndex = value ? 0 : 1; }
        }

        public bool IsRandom
        {
            get { return PART_commboBoxRandom.SelectedIndex == 1; }
            set { PART_commboBoxRandom.SelectedIndex = value ? 1 : 0; }
        }

        public string ModelConnIp
        {
            get { return PART_textEditIp.Text; }
            set { PART_textEditIp.Text = value; }
        }

        public int ModelConnPort
        {
            get { return PART_textEditPort.Text.ToIntEx(); }
            set { PART_textEditPort.Text = value.ToString(); }
        }

        public string ModelConnLogin
        {
            get { return PART_textEditLogin.Text; }
            set { PART_textEditLogin.Text = value; }
        }

        public string ModelConnPass
        {
            get { return PART_textEditPass.Text; }
            set { PART_textEditPass.Text = value; }
        }

        public ClientSeqModel Model
        {
            // Writes the current control values into the held model and returns that same
            // instance, not a new one.
            get
            {
                _model.Repeat = Repeat;
                _model.IsRandom = IsRandom;
                _model.ConnIp = ModelConnIp;
                _model.ConnPort = ModelConnPort;
                _model.ConnLogin = ModelConnLogin;
                _model.ConnPass = ModelConnPass;
                return _model;
            }
            set
            {
                _model = value;
                Repeat = value.Repeat;
                IsRandom = value.IsRandom;
                ModelConnIp = value.ConnIp;
                ModelConnPort = value.ConnPort;
                ModelConnLogin = value.ConnLogin;
                ModelConnPass = value.ConnPass;

                // Rebinds the list so the buttons below edit the new model's Items.
                PART_listView.ItemsSource = value.Items;
            }
        }

        public WindowClientSeq()
        {
            InitializeComponent();
            Owner = Program.CurrentWindow;

            _model = new ClientSeqModel();
            PART_listView.ItemsSource = _model.Items;
        }

        private void OkCancelControl_OkClick(object sender, RoutedEventArgs e)
        {
            if (ModelConnLogin.IsNotValid())
            {
                WindowMessageBox.ShowError("Введите имя пользователя");
                return;
            }
            if (Repeat)
            {
                ClientSeqItem last = _model.Items.Count != 0 ? _model.Items[_model.Items.Count - 1] : null;
                // The last Start is the sum of all durations, so zero means one pass takes no
                // time. An empty list is refused as well. Durations 0 and 0 give 0 and are
                // refused; durations 0 and 10 s give 10 s and pass.
                if (last == null || last.Start == new TimeSpan(0, 0, 0))
                {
                    WindowMessageBox.ShowError("Программа зациклится. Установлен повтор при времени равном 0");
                    return;
                }
            }
            
            DialogResult = true;
        }

        /// <summary>
        /// Start is a running total that includes the item's own Duration. Durations 10 s, 30 s and
        /// 0 give Start values of 10 s, 40 s and 40 s.
        /// </summary>
        private void UpdateStartTimeItems()
        {
            TimeSpan sum = new TimeSpan(0, 0, 0);
            for (int i = 0; i < _model.Items.Count; i++)
            {
                ClientSeqItem item = _model.Items[i];
                sum = sum.Add(item.Duration);
                item.Start = sum;
            }

            PART_listView.Refresh();
        }

        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            WindowClientSeqItem w = new WindowClientSeqItem();
            // Only the first item keeps the zero default; later items open on the second time
            // entry.
            if (_model.Items.Count != 0)
                w.SetTimeNotNull();
            if (w.ShowDialog() == true)
            {
                ClientSeqItem newItem = w.Item;
                _model.Items.Add(newItem);
                UpdateStartTimeItems();
            }
        }

        private void ButtonEditClick(object sender, RoutedEventArgs e)
        {
            ClientSeqItem selectedItem = PART_listView.SelectedItem as ClientSeqItem;
            if (selectedItem != null)
            {
                WindowClientSeqItem w = new WindowClientSeqItem();
                w.Item = selectedItem;

                if (w.ShowDialog() == true)
                {
                    // The dialog's Item builds a new object, so its values go through Copy on the
                    // item already in the list.
                    selectedItem.Copy(w.Item);
                    UpdateStartTimeItems();
                }
            }
        }

        private void ButtonDeleteClick(object sender, RoutedEventArgs e)
        {
            ClientSeqItem selectedItem = PART_listView.SelectedItem as ClientSeqItem;
            if (selectedItem != null)
            {
                _model.Items.Remove(selectedItem);
                UpdateStartTimeItems();
            }
        }
    }
}
