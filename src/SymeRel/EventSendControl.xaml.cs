/*
 * Builds an event record from the selected event code and the partition and data fields, shows its
 * fields in the preview control and sends it through one of three channel panels. Init must run
 * before the first click, because it supplies the channel panels and the data provider whose
 * device type and serial go into the record. The send runs on a new thread, since SendEvent
 * returns only with a result. That thread logs the outcome through the provider and posts it to
 * the result text.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using SharpLib;

namespace SymeRel
{
    /// <summary>
    /// Вкладка "События": запись события прибора эмулятора через выбранную панель канала.
    /// </summary>
    public partial class EventSendControl : UserControl
    {
        private IDataProvider _dataProvider;
        private ChannelTestControl[] _channels;
        private ComboBoxConverterTable<MsrvEventTyp> _tableEvent;
        private int _msgId;

        public EventSendControl()
        {
            InitializeComponent();

            _tableEvent = new ComboBoxConverterTable<MsrvEventTyp>();
            // Every MsrvEventTyp value is listed, and the table maps between combo box index and
            // code in both directions.
            foreach (MsrvEventTyp code in Enum.GetValues(typeof(MsrvEventTyp)))
            {
                _tableEvent.Add(code, code.ToStringEx());
            }
            PART_comboBoxEvent.ItemsSource = _tableEvent.Items;
            PART_comboBoxEvent.SelectedIndex = _tableEvent.ValueToIndex(MsrvEventTyp.SEC_SHLEIF_ALARM);
        }

        public void Init(IDataProvider dataProvider, ChannelTestControl gprs1, ChannelTestControl gprs2, ChannelTestControl eth)
        {
            _dataProvider = dataProvider;
            // The channel combo box index picks from this array, so the order gprs1, gprs2, eth
            // must match the combo box items.
            _channels = new ChannelTestControl[] { gprs1, gprs2, eth };
        }

        /// <summary>
        /// Данные пустые или не число - событие без данных. Передача ждет подтверждения в отдельном
        /// потоке.
        /// </summary>
        private void ButtonSendClick(object sender, RoutedEventArgs e)
        {
            ChannelTestControl channel = _channels[PART_comboBoxChannel.SelectedIndex];
            MsrvEventTyp code = _tableEvent.IndexToValue(PART_comboBoxEvent.SelectedIndex);

            // The message id is incremented before use, so the first send uses 1 and each later
            // send uses the next number.
            MsrvRecordEvent evt = MsrvRecordEvent.Generate((MirevelDeviceTyp)_dataProvider.DeviceTyp, (int)_dataProvider.DeviceSerial,
                ++_msgId, PART_textBoxRazdel.Text.ToIntEx(), code, PART_textBoxData.Text.ToIntEx());

            PART_eventPresent.UpdateData(evt.StiId, evt.StiRazdel, evt.StiMsgId, evt.DevId, evt.DevAdr, (byte)evt.DevTyp,
                evt.Event.Code, (byte)evt.Event.Typ, evt.Event.Len, Mem.Clone(evt.Event.Data, 0, evt.Event.Len));
            PART_textBlockResult.Text = "Передача";

            Thread thread = new Thread(() =>
            {
                EProtoError result = channel.SendEvent(evt);
                string text = (result == EProtoError.None) ? "Событие доставлено" : "Событие не доставлено: " + result;

                _dataProvider.AddMessage(text);
                Dispatcher.BeginInvoke(new Action(() => PART_textBlockResult.Text = text));
            });
            thread.Start();
        }
    }
}
