/*
 * Edits one EventSeqItem with the same three combo boxes and the same tables as the
 * client-sequence item dialog: a duration, an event type and an integer data value. Each selection
 * is mapped to a value through a ComboBoxConverterTable built in the constructor. GetDataByTyp
 * decides which table, if any, feeds the data combo for the chosen event. UpdateEventData rebinds
 * that combo when the event changes. Reading Item returns a new EventSeqItem made from the
 * selections, and writing Item moves an existing one's values into the combos.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SharpLib;

namespace SymeRel
{
    public partial class WindowEventSeqItem
    {
        /// <summary>
        /// Fixed durations in ascending order from zero to eight hours; only these values can be
        /// selected.
        /// </summary>
        private ComboBoxConverterTable<TimeSpan> _tableTime;
        private ComboBoxConverterTable<MsrvEventTyp> _tableEvent;
        private ComboBoxConverterTable<int> _tableShl;
        private ComboBoxConverterTable<int> _tableRazdel;
        private ComboBoxConverterTable<int> _tableKey;

        public TimeSpan EventTime
        {
            get
            {
                int index = PART_comboBoxTime.SelectedIndex;
                return _tableTime.IndexToValue(index);
            }

            set { PART_comboBoxTime.SelectedIndex = _tableTime.ValueToIndex(value); }
        }

        public MsrvEventTyp EventTyp
        {
            get
            {
                int index = PART_comboBoxEvent.SelectedIndex;
                return _tableEvent.IndexToValue(index);
            }

            set { PART_comboBoxEvent.SelectedIndex = _tableEvent.ValueToIndex(value); }
        }

        /// <summary>
        /// -1 stands for no data when the event type has no table; otherwise the selected index is
        /// turned into a value of the table for that type.
        /// </summary>
        public int EventData
        {
            get
            {
                ComboBoxConverterTable<int> table = GetDataByTyp();
                if (table == null)
                    return -1;

                int index = PART_comboBoxData.SelectedIndex;
                return table.IndexToValue(index);
            }
            set
            {
                ComboBoxConverterTable<int> table = GetDataByTyp();
                // Without a table for the current type, the assigned value has no effect.
                if (table != null)
                    PART_comboBoxData.SelectedIndex = table.ValueToIndex(value);
            }
        }

        public EventSeqItem Item
        {
            get
            {
                // A new instance on every read, unconnected to any item previously assigned
                // through the setter.
                return new EventSeqItem
                {
                    Duration = EventTime,
                    EventTyp = EventTyp,
                    EventData = EventData
                };
            }

            set
            {
                // The order matters: EventData's setter looks up its table from the event selected
                // at that point, so EventTyp has to be applied first.
                EventTime = value.Duration;
                EventTyp = value.EventTyp;
                EventData = value.EventData;
            }
        }

        public WindowEventSeqItem()
        {
            InitializeComponent();

            Owner = Program.CurrentWindow;

            // -----------------------------------------------------------------
            _tableTime = new ComboBoxConverterTable<TimeSpan>();
            _tableTime.Add(new TimeSpan(0, 0, 0), "00:00:00 (начинать сразу)");
            _tableTime.Add(new TimeSpan(0, 0, 10), "00:00:10 (10 секунд)");
            _tableTime.Add(new TimeSpan(0, 0, 30), "00:00:30 (30 секунд)");
            _tableTime.Add(new TimeSpan(0, 1, 0), "00:01:00 (1 минута)");
            _tableTime.Add(new TimeSpan(0, 2, 0), "00:02:00 (2 минуты)");
            _tableTime.Add(new TimeSpan(0, 5, 0), "00:05:00 (5 минут)");
            _tableTime.Add(new TimeSpan(0, 10, 0), "00:10:00 (10 минут)");
            _tableTime.Add(new TimeSpan(0, 30, 0), "00:30:00 (30 минут)");
            _tableTime.Add(new TimeSpan(1, 0, 0), "01:00:00 (1 час)");
            _tableTime.Add(new TimeSpan(8, 0, 0), "08:00:00 (8 часов)");

            // -----------------------------------------------------------------
            _tableEvent = new ComboBoxConverterTable<MsrvEventTyp>();
            // The pause entry sits at index 0, and its UNKNOW type takes no data.
            _tableEvent.Add(MsrvEventTyp.UNKNOW, "Пауза");
                        
            _tableEvent.Add(MsrvEventTyp.SEC_MODE_ON, MsrvEventTyp.SEC_MODE_ON.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_MODE_OFF, MsrvEventTyp.SEC_MODE_OFF.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_ALARM, MsrvEventTyp.SEC_SHLEIF_ALARM.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_ON_BREAK, MsrvEventTyp.SEC_SHLEIF_ON_BREAK.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_ON_SHORT, MsrvEventTyp.SEC_SHLEIF_ON_SHORT.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_FIRE, MsrvEventTyp.SEC_SHLEIF_FIRE.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_FIRE_AFTER_WARNING, MsrvEventTyp.SEC_SHLEIF_FIRE_AFTER_WARNING.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_FIRE_FAULT, MsrvEventTyp.SEC_SHLEIF_FIRE_FAULT.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_RESTORE_ALARM, MsrvEventTyp.SEC_SHLEIF_RESTORE_ALARM.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_RESTORE_FAULT, MsrvEventTyp.SEC_SHLEIF_RESTORE_FAULT.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_SHLEIF_RESTORE_FIRE, MsrvEventTyp.SEC_SHLEIF_RESTORE_FIRE.ToStringEx());
            _tableEvent.Add(MsrvEventTyp.SEC_RESTART, MsrvEventTyp.SEC_RESTART.ToStringEx());

            // -----------------------------------------------------------------
            _tableShl = new ComboBoxConverterTable<int>();
            // Shleif values run from 1 to 24; they serve every event type not handled explicitly
            // in GetDataByTyp.
            for (int i = 1; i <= 24; i++)
                _tableShl.Add(i, "Шлейф " + i.ToString());
            // -----------------------------------------------------------------
            _tableRazdel = new ComboBoxConverterTable<int>();
            for (int i = 1; i <= 16; i++)
                _tableRazdel.Add(i, "Раздел " + i.ToString());

            // -----------------------------------------------------------------
            _tableKey = new ComboBoxConverterTable<int>();
            // Key values run from 0 to 32, 33 entries in all.
            for (int i = 0; i <= 32; i++)
                _tableKey.Add(i, "Ключ " + i.ToString());
            
            // -----------------------------------------------------------------
            PART_comboBoxTime.ItemsSource = _tableTime.Items;
            // The default duration is the first entry, zero.
            PART_comboBoxTime.SelectedIndex = 0;

            PART_comboBoxEvent.ItemsSource = _tableEvent.Items;
            // Index 1 is SEC_MODE_ON, so by default the data combo shows _tableKey.
            PART_comboBoxEvent.SelectedIndex = 1;

            // Fills the data combo for the default event selected just above.
            UpdateEventData();
        }

        public void SetTimeNotNull()
        {
            // Moves the time from zero to index 1, ten seconds.
            PART_comboBoxTime.SelectedIndex = 1;
        }

        /// <summary>
        /// Returns _tableKey for SEC_MODE_ON and SEC_MODE_OFF and null for UNKNOW and SEC_RESTART.
        /// Every remaining event type falls through to _tableShl.
        /// </summary>
        private ComboBoxConverterTable<int> GetDataByTyp()
        {
            MsrvEventTyp eventTyp = EventTyp;
            if (eventTyp == MsrvEventTyp.SEC_MODE_ON ||
                eventTyp == MsrvEventTyp.SEC_MODE_OFF)
                return _tableKey;

            if (eventTyp == MsrvEventTyp.UNKNOW ||
                eventTyp == MsrvEventTyp.SEC_RESTART)
                return null;

            return _tableShl;
        }

        private void UpdateEventData()
        {
            ComboBoxConverterTable<int> table = GetDataByTyp();
            // A null table clears the data combo; otherwise it is rebound and set back to the
            // first entry, key 0 or shleif 1.
            if (table != null)
            {
                PART_comboBoxData.ItemsSource = table.Items;
                PART_comboBoxData.SelectedIndex = 0;
            }
            else
                PART_comboBoxData.ItemsSource = null;
        }

        private void PART_comboBoxEvent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateEventData();
        }

        private void OkCancelControl_OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
