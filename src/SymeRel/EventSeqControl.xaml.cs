/*
 * Keeps a list of named event sequences stored in Program.Config.BenchEventSeq and shows it in a
 * list view. A context menu sends Add, Edit and Delete clicks to the control, and each confirmed
 * change is written back to the config and saved. EventSeqModel holds an ordered collection of
 * EventSeqItem steps, and each step has a start, a duration, an event type and data. For XML, the
 * TimeSpan properties are ignored and the StartTicks and DurationTicks properties are serialized
 * in their place. Init must run before Add, Edit or Delete, because only Init assigns _models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using SharpLib;

namespace SymeRel
{
    public partial class EventSeqControl : UserControl
    {
        /// <summary>
        /// This is the same collection that the list view shows once Init has run, and it is null
        /// before that.
        /// </summary>
        public ObservableCollection<EventSeqModel>    _models;

        public ObservableCollection<EventSeqModel>  Models
        {
            get { return _models; }
            set { _models = value; }
        }

        public EventSeqControl()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // Takes the config's collection by reference, so adds and removes here change the
            // config object itself, and Save writes back that same reference.
            _models = Program.Config.BenchEventSeq;

            // The menu is given this control and the list so that its click handler can read the
            // current selection and call Add, Edit or Delete.
            PART_listEventSeq.ContextMenu = new EventSeqContextMenu(this, PART_listEventSeq);
            PART_listEventSeq.ItemsSource = _models;
        }

        void Save()
        {
            Program.Config.BenchEventSeq = _models;
            // The whole collection is saved after every confirmed change, not only the entry that
            // changed.
            Program.SaveConfig();
        }

        public void Add()
        {
            var w = new WindowEventSeq();

            var res = w.ShowDialog();
            // When the dialog is cancelled, nothing is added or saved.
            if (res == true)
            {
                var model = w.Model;

                _models.Add(model);

                Save();
            }
        }

        public void Edit(EventSeqModel model)
        {
            var w = new WindowEventSeq();

            // The existing object is passed in, so item changes made in the dialog go straight
            // into model.Items, and reading w.Model writes the name and flags into this same
            // object.
            w.Model = model;

            var res = w.ShowDialog();
            if (res == true)
            {
                model = w.Model;

                // The models are changed in place rather than replaced in the collection, so the
                // list is refreshed to show the new values.
                PART_listEventSeq.Refresh();

                Save();
            }
        }

        public void Delete(EventSeqModel model)
        {
            var res = WindowMessageBox.ShowQuestion("Удалить?");
            // Nothing is removed or saved unless the question is confirmed.
            if (res)
            {
                _models.Remove(model);

                Save();
            }
        }
    }

    /// <summary>
    /// One timed step in a sequence: an event type with its data, a start offset and a duration.
    /// </summary>
    public class EventSeqItem
    {
        [XmlIgnore]
        public TimeSpan Start { get; set; }

        [XmlIgnore]
        public TimeSpan Duration { get; set; }

        public MsrvEventTyp     EventTyp { get; set; }
        public int              EventData { get; set; }


        /// <summary>
        /// This is the serialized form of Start, and setting it rebuilds the TimeSpan; for example,
        /// 10 seconds is stored as 100,000,000 ticks.
        /// </summary>
        public long StartTicks
        {
            get { return Start.Ticks; }
            set { Start = new TimeSpan(value); }
        }

        public long DurationTicks
        {
            get { return Duration.Ticks; }
            set { Duration = new TimeSpan(value); }
        }

        [XmlIgnore]
        public string EventTypText
        {
            get { return EventTyp.ToStringEx(); }
        }

        [XmlIgnore]
        public string EventDataText
        {
            get
            {
                // UNKNOW and SEC_RESTART show no data, and the two SCUD types show a labelled
                // number. Every other type shows a different labelled number, unless EventData is
                // still -1.
                switch (this.EventTyp)
                {
                    case SharpLib.MsrvEventTyp.UNKNOW:
                    case SharpLib.MsrvEventTyp.SEC_RESTART:
                        return "";
                    case SharpLib.MsrvEventTyp.SCUD_NOCLOSE:
                    case SharpLib.MsrvEventTyp.SCUD_OPEN:
                        return "Ключ: " + this.EventData.ToString();

                    default:
                        if (EventData != -1) return "Шлейф: " + this.EventData.ToStringEx();
                        return "";
                }
            }
        }

        public string StartText
        {
            get { return Start.ToString(); }
        }

        [XmlIgnore]
        public string DurationText
        {
            get
            {
                // A zero duration shows as empty; otherwise 90 seconds shows as "+00:01:30".
                if (DurationTicks == 0) return "";
                return "+" + Duration.ToString();
            }
        }


        public EventSeqItem()
        {
            Start = new TimeSpan();
            Duration = new TimeSpan();
            this.EventTyp = SharpLib.MsrvEventTyp.UNKNOW;
            // The value -1 means no data is set, and EventDataText shows an empty string for it.
            this.EventData = -1;
        }

        /// <summary>
        /// Copies all four values, so an edited copy can be written into an item that is already in
        /// a collection.
        /// </summary>
        public void Copy(EventSeqItem item)
        {
            this.Start = item.Start;
            this.Duration = item.Duration;
            this.EventTyp = item.EventTyp;
            this.EventData = item.EventData;
        }
    }

    public class EventSeqModel
    {
        public string       Name { get; set; }
        public bool         Repeat { get; set; }
        public bool         IsRandom { get; set; }
        public ObservableCollection<EventSeqItem>   Items { get; set; }
        

        [XmlIgnore]
        public TimeSpan TotalTime
        {
            get
            {
                // The total is the sum of all item durations; for example, durations of 5 s and 10
                // s give 00:00:15.
                var time = new TimeSpan(0, 0, 0);

                foreach (var item in Items)
                {
                    time = time.Add(item.Duration);
                }

                return time;
            }
        }

        public EventSeqModel()
        {
            Items = new ObservableCollection<EventSeqItem>();
        }

        /// <summary>
        /// Returns every item whose Start equals exactly the given whole second, or an empty list
        /// if none match. For example, 15 matches a Start of 00:00:15 but not 00:00:15.5. Several
        /// items can match when some durations are zero.
        /// </summary>
        public List<EventSeqItem> GetCurrentItem(int seconds)
        {
            List<EventSeqItem>  list = new List<EventSeqItem>();

            var time = new TimeSpan(0, 0, seconds);

            foreach (var item in this.Items)
            {
                if (item.Start == time)
                {
                    list.Add(item);
                }
            }

            return list;
        }
    }

    public class EventSeqContextMenu : ContextMenu
    {
        EventSeqControl     _owner;
        ListViewEx          _listView;

        public EventSeqContextMenu(EventSeqControl owner, ListViewEx listView)
        {
            _owner = owner;
            _listView = listView;

            var item1 = new MenuItem();
            item1.Header = "Добавить";
            item1.Click += item_Click;
            // The Tag value tells item_Click which action was chosen: 1 is add, 2 is edit and 3 is
            // delete.
            item1.Tag = 1;

            var itemEdit = new MenuItem();
            itemEdit.Header = "Редактировать";
            itemEdit.Click += item_Click;
            itemEdit.Tag = 2;

            var itemDel = new MenuItem();
            itemDel.Header = "Удалить";
            itemDel.Click += item_Click;
            itemDel.Tag = 3;

            // Edit appears first on screen, so the display order is not the same as the tag order.
            Items.Add(itemEdit);
            Items.Add(new Separator());
            Items.Add(item1);
            Items.Add(new Separator());
            Items.Add(itemDel);
        }

        void item_Click(object sender, RoutedEventArgs e)
        {
            var tag = (int)(sender as MenuItem).Tag;
            // This is null when nothing is selected, which is why edit and delete check it and add
            // does not.
            var model = _listView.SelectedItem as EventSeqModel;

            switch (tag)
            {
                case 1:     
                    {
                        _owner.Add();
                        break;
                    }
                case 2: 
                    {
                        if (model != null)
                        {
                            _owner.Edit(model);
                        }
                        
                        break;
                    }

                case 3: 
                    {
                        if (model != null)
                        {
                            _owner.Delete(model);
                        }
                        break;
                    }
            }
        }
    }
}
