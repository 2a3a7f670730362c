/*
 * A dialog that edits one EventSeqModel. The repeat and random combo boxes and the name box are
 * copied into the model only when Model is read. The item list is bound directly to the model's
 * Items, so add, edit and delete change the model at once. After each item change, all start times
 * are recalculated from the durations. OK checks the name, the item count and a zero-time repeat
 * before it sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SharpLib;

namespace SymeRel
{
    public partial class WindowEventSeq : Window
    {
        EventSeqModel       _model;

        public bool Repeat
        {
            // For Repeat, index 0 means on, but for IsRandom, index 1 means on.
            get { return PART_commboBoxRepeat.SelectedIndex == 0; }
            set { PART_commboBoxRepeat.SelectedIndex = value ? 0 : 1; }
        }

        public bool IsRandom
        {
            get { return PART_commboBoxRandom.SelectedIndex == 1; }
            set { PART_commboBoxRandom.SelectedIndex = value ? 1 : 0; }
        }

        public string ModelName
        {
            get { return PART_textEditName.Text; }
            set { PART_textEditName.Text = value; }
        }

        public EventSeqModel Model
        {
            get
            {
                // Reading Model copies the current form values into the model before returning it.
                _model.Repeat = Repeat;
                _model.IsRandom = IsRandom;
                _model.Name = ModelName;

                return _model;
            }

            set
            {
                _model = value;

                Repeat = value.Repeat;
                IsRandom = value.IsRandom;
                ModelName = value.Name;

                PART_listView.ItemsSource = value.Items;
            }
        }

        public WindowEventSeq()
        {
            InitializeComponent();

            Owner = Program.CurrentWindow;

            // A fresh model lets items be added when Model has never been set.
            _model = new EventSeqModel();

            PART_listView.ItemsSource = _model.Items;
        }

        private void OkCancelControl_OkClick(object sender, RoutedEventArgs e)
        {
            if (ModelName.IsNotValid())
            {
                WindowMessageBox.ShowError("Введите имя последовательности");
                return;
            }

            if (PART_listView.Items.Count == 0)
            {
                WindowMessageBox.ShowError("Не добавлены элементы");
                return;
            }

            // The last item's Start is the sum of all durations, so zero means every duration is
            // zero. For example, two items with zero duration give a last start of 0, and the
            // dialog refuses that combination when repeat is on.
            if (Repeat && _model.Items[_model.Items.Count - 1].Start == new TimeSpan(0, 0, 0))
            {
                WindowMessageBox.ShowError("Программа зациклится. Установлен повтор при времени равном 0");
                return;
            }

            DialogResult = true;
        }

        void UpdateStartTimeItems()
        {
            // Each Start is the running total that includes the item's own duration; durations of
            // 5 s and 10 s give starts of 00:00:05 and 00:00:15.
            var start = new TimeSpan(0, 0, 0);

            for (int i = 0; i < _model.Items.Count; i++)
            {
                var item = _model.Items[i];

                start = start.Add(item.Duration);

                item.Start = start;
            }

            PART_listView.Refresh();
        }

        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            var w = new WindowEventSeqItem();
            // SetTimeNotNull is called only when the model already holds items, so the first
            // item's dialog is left as it is.
            if (_model.Items.Count != 0) 
                w.SetTimeNotNull();

            var res = w.ShowDialog();
            if (res == true)
            {
                var item = w.Item;

                _model.Items.Add(item);

                UpdateStartTimeItems();
            }
        }

        private void ButtonEditClick(object sender, RoutedEventArgs e)
        {
            var item = PART_listView.SelectedItem as EventSeqItem;
            if (item != null)
            {
                var w = new WindowEventSeqItem();

                w.Item = item;

                var res = w.ShowDialog();
                if (res == true)
                {
                    // The edited values are copied into the existing item so that it keeps its
                    // place in the collection, and then the start times are recalculated.
                    item.Copy(w.Item);

                    UpdateStartTimeItems();
                }
            }
        }

        private void ButtonDeleteClick(object sender, RoutedEventArgs e)
        {
            var item = PART_listView.SelectedItem as EventSeqItem;
            if (item != null)
            {
                _model.Items.Remove(item);
                // Start times are recalculated after a removal, so every later item moves earlier
                // by the removed item's duration.
                UpdateStartTimeItems();
            }
        }
        
    }
}
