/*
 * Stores a device's settings as one text of key=value lines and reads or writes single keys inside
 * that text. Each public Get/Set method is tied to one key constant and goes through
 * ReadString/ReadInt/ReadBoolean or WriteString/WriteInt/WriteBoolean. Those helpers use
 * SearchIndexes to find where the value of a key that begins a line starts and ends. A write
 * either replaces that value span or appends a new "key=value\r\n" line. The only state is the
 * _value string, so a later read sees an earlier write at once.
 */
using System;
using SharpLib;

namespace Mirevel.Pcn
{
    // Класс - обертка для строки параметров девайса
    public class MsrjDataSettings
    {
        #region Constants...

        // Параметры привязки базы данных MS
        private const string MS_DATA_ADAPTER_PARAM_SYNC_OBJECTS = "SyncObjects";
        private const string MS_DATA_ADAPTER_PARAM_SYNC_DEVICES = "SyncDevices";

        // Параметры привязки IP-соединений MS
        private const string MS_DATA_ADAPTER_PARAM_SERVER_HOST = "ServerHost";
        private const string MS_DATA_ADAPTER_PARAM_SERVER_PORT = "ServerPort";
        private const string MS_DATA_ADAPTER_PARAM_LOGIN = "Login";
        private const string MS_DATA_ADAPTER_PARAM_PASS = "Password";
        private const string MS_DATA_ADAPTER_PARAM_VERSION = "Version";

        // Параметры привязки серийных соединений MS
        private const string MS_DATA_ADAPTER_PARAM_SERIAL_PORT = "Port";
        private const string MS_DATA_ADAPTER_PARAM_SERIAL_SPEED = "Speed";
        private const string MS_DATA_ADAPTER_PARAM_SERIAL_DATABITS = "DataBits";
        private const string MS_DATA_ADAPTER_PARAM_SERIAL_STOPBITS = "StopBits";
        private const string MS_DATA_ADAPTER_PARAM_SERIAL_PARITY = "Parity";
        private const string MS_DATA_ADAPTER_PARAM_DEVICE_MAP = "DeviceMap";
        // Параметры привязки TCP соединений MS
        private const string MS_DATA_ADAPTER_PARAM_NET_TYP = "NetType";

        // Параметры привязки MCI соединений MS
        private const string MS_DATA_ADAPTER_PARAM_INIT = "Init";
        private const string MS_DATA_ADAPTER_PARAM_INIT2 = "Init2";
        
        // Общие параметры привязки MS
        private const string MS_DATA_ADAPTER_PARAM_LOG_ENABLE = "Log";
        private const string MS_DATA_ADAPTER_PARAM_BALANCE_REQ = "BalanceReq";
        private const string MS_DATA_ADAPTER_PARAM_BALANCE_ANSWER = "BalanceAns";
        private const string MS_DATA_ADAPTER_PARAM_BALANCE_LIMIT = "BalanceLimit";
        private const string MS_DATA_ADAPTER_PARAM_CALL_BREAK_TYP = "CallBreakType";
        private const string MS_DATA_ADAPTER_PARAM_CALL_ID_EVENT = "CallID.Event";
        private const string MS_DATA_ADAPTER_PARAM_CALL_ID_SENSOR = "CallID.Sensor";
        private const string MS_DATA_ADAPTER_PARAM_CALL_ID_KEY = "CallID.Key";
        private const string MS_DATA_ADAPTER_PARAM_RESTART = "Restart";
        private const string MS_DATA_ADAPTER_PARAM_INCOMING_SMS_LIMIT = "IncomingSMSLimit";
        private const string MS_DATA_ADAPTER_PARAM_INCOMING_RING_LIMIT = "IncomingRingLimit";
        private const string MS_DATA_ADAPTER_PARAM_DEVICE_LIST = "DeviceList";
        private const string MS_DATA_ADAPTER_PARAM_INTERFACE = "Interface";
        private const string MS_DATA_ADAPTER_PARAM_METRIC = "Metric";

        // Параметры объекта MS
        private const string MS_DATA_OBJECT_GPRS_1_SRC_TYP = "Cid";
        private const string MS_DATA_OBJECT_SHL_MODEONOFF_HIDE = "ShlModeOnOffHide";
        /// <summary>
        /// The channel suffixes .0, .1 and .2 are mapped to Gprs_1, Gprs_2 and Eth by the switch
        /// statements in GetUseChannel and SetUseChannel.
        /// </summary>
        private const string MS_DATA_OBJECT_USE_GPRS_1 = "UseChannel.0";
        private const string MS_DATA_OBJECT_USE_GPRS_2 = "UseChannel.1";
        private const string MS_DATA_OBJECT_USE_ETH = "UseChannel.2";
        /// <summary>
        /// The Timer.N keys are read and written as integers; only Timer.2 to Timer.7 are picked
        /// per channel through the switches below.
        /// </summary>
        private const string MS_DATA_OBJECT_TIMER_ACTIVITY = "Timer.0";
        private const string MS_DATA_OBJECT_TIMER_ONLINE = "Timer.1";
        private const string MS_DATA_OBJECT_TIMER_IND_GPRS_1 = "Timer.2";
        private const string MS_DATA_OBJECT_TIMER_IND_GPRS_2 = "Timer.3";
        private const string MS_DATA_OBJECT_TIMER_IND_ETH = "Timer.4";
        private const string MS_DATA_OBJECT_TIMER_FAILED_GPRS_1 = "Timer.5";
        private const string MS_DATA_OBJECT_TIMER_FAILED_GPRS_2 = "Timer.6";
        private const string MS_DATA_OBJECT_TIMER_FAILED_ETH = "Timer.7";
        private const string MS_DATA_OBJECT_TIMER_SUPPRESS = "Timer.8";
        private const string MS_DATA_OBJECT_TIMER_LINK = "Timer.9";
        private const string MS_DATA_OBJECT_TIMER_DELAYEDALARM = "Tda";
        private const string MS_DATA_OBJECT_TIMER_KTSRESTORE = "Tkr";
        private const string MS_DATA_OBJECT_SUBLABEL = "SubLabel";
        private const string MS_DATA_OBJECT_SUBPATH = "SubPath";
        private const string MS_DATA_OBJECT_CID_SENDERS = "CidSndrs";
        private const string MS_DATA_OBJECT_CID_NUMBER = "ObjCidNumber";
        private const string MS_DATA_OBJECT_CID_PARTITE = "ObjCidPartite";
        private const string MS_DATA_OBJECT_GEO_LAT = "Lat";
        private const string MS_DATA_OBJECT_GEO_LON = "Lon";
        private const string MS_DATA_OBJECT_VISI = "Butt";
        #endregion

        #region Fields...
        /// <summary>
        /// Holds the whole settings text; every read searches it again and every write changes it
        /// in place, so there is no cached copy to keep in step.
        /// </summary>
        private string _value;  // оболочка для строки-параметра MS
        #endregion

        #region Properties...
        /// <summary>
        /// Assigning here swaps in a new settings text; all later Get/Set calls work on the new
        /// text.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region Constructors...
        /// <summary>
        /// Starts with an empty text, so the first write appends its line without a leading
        /// separator.
        /// </summary>
        public MsrjDataSettings()
        {
            _value = "";
        }

        /// <summary>
        /// Keeps the given text as it is; no parsing happens until a key is read or written.
        /// </summary>
        public MsrjDataSettings( String value )
        {
            _value = value;
        }
        #endregion

        #region Methods...

        /// <summary>
        /// On success, offsetStart is the first character of the key's value and offsetEnd is just
        /// past its last character, with the line's "\n" or "\r\n" left out. Example: in
        /// "A=5\r\nB=7", key "B" gives 7..8 and key "A" gives 2..3.
        /// </summary>
        private bool SearchIndexes(string param, out int offsetStart, out int offsetEnd)
        {
            offsetStart = offsetEnd = 0;
            // When IsNotValid reports the text as unusable, no key is found, so reads fall back to
            // defaults and writes take the append path.
            if (_value.IsNotValid())
            {
                return false;
            }
            // Searching for "param=" and not just "param" stops a key from matching a longer key
            // that only begins with the same text, e.g. "Timer.1" inside "Timer.10=".
            string p = param + "=";
            int findStart;
            do
            {
                // The arithmetic below treats the result as the position just past "param=".
                // Feeding it back as the next start position makes a rejected match skip ahead
                // instead of being found again.
                offsetStart = _value.SearchEx(p, offsetStart);
                if (offsetStart == -1)
                {
                    return false;
                }
                // findStart is where the key text itself begins. The match is accepted only at the
                // very start of the text (findStart 0) or right after a '\n'. This rejects "XLat="
                // when looking for "Lat".
                findStart = offsetStart - p.Length;
            }
            while (findStart > 0 && _value[findStart - 1] != '\n');
            // As with the key search, the result is treated as the position just past the '\n'.
            // Subtracting one below moves it back onto the '\n' itself.
            offsetEnd = _value.SearchEx("\n", offsetStart);
            if (offsetEnd == -1)
            {
                // A key on a final line with no terminating '\n' has its value run to the end of
                // the text.
                offsetEnd = _value.Length + 1;
            }
            offsetEnd = offsetEnd - 1;
            // Steps back over a '\r' so values from "\r\n"-terminated lines do not carry it. With
            // "A=5\r\n", the end moves from 4 to 3.
            if (offsetEnd > 0 && _value[offsetEnd - 1] == '\r')
            {
                offsetEnd = offsetEnd - 1;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the key is absent, without changing the text. WriteString relies on
        /// that result to decide whether to append a new line instead.
        /// </summary>
        private bool SetValue(string param, string value)
        {
            // Поиск значения параметра
            int findStart, findEnd;
            if (!SearchIndexes(param, out findStart, out findEnd))
            {
                return false;
            }

            // Hands ReplaceEx the value span found above. The key, the '=' and the line ending lie
            // outside that span.
            _value = _value.ReplaceEx(value, findStart, findEnd);
            return true;
        }

        /// <summary>
        /// Returns null only when the key is absent. A present key with nothing after '=' returns
        /// an empty string, which ReadString does not replace with the default.
        /// </summary>
        private string GetValue(string param)
        {
            // Поиск значения параметра
            int findStart, findEnd;
            if (!SearchIndexes(param, out findStart, out findEnd))
            {
                return null;
            }
            return _value.Substring(findStart, findEnd - findStart);
        }

        /// <summary>
        /// Updates the value if the key exists, otherwise appends a line. Example: "A=5" plus
        /// WriteString("B","7") gives "A=5\r\nB=7\r\n". The separator is added first only because
        /// the text did not end in '\n'.
        /// </summary>
        private void WriteString(string param, string value)
        {
            if (!SetValue(param, value))
            {
                if (_value.Length > 0)
                {
                    if (_value[_value.Length - 1] != '\n')
                    {
                        _value += "\r\n";
                    }
                }
                _value += String.Format("{0}={1}\r\n", param, value);
            }
        }

        /// <summary>
        /// Stores the number in its ToString form, which ReadInt later parses back with ToIntEx.
        /// </summary>
        private void WriteInt(string param, int value)
        {
            WriteString(param, value.ToString());
        }

        /// <summary>
        /// Booleans are stored as "1" or "0", matching what ReadBoolean and GetGprs1SrcTyp expect.
        /// </summary>
        private void WriteBoolean(string param, bool value)
        {
            WriteString(param, value ? "1" : "0");
        }

        private string ReadString(string param, string defValue)
        {
            string value = GetValue(param);
            if (value == null)
            {
                value = defValue;
            }
            return value;
        }

        /// <summary>
        /// A missing key turns the default into a string and parses it back, so the default and a
        /// stored value take the same ToIntEx path.
        /// </summary>
        private int ReadInt(string param, int defValue)
        {
            return ReadString(param, defValue.ToString()).ToIntEx();
        }

        /// <summary>
        /// Any stored non-zero integer counts as true, not only 1.
        /// </summary>
        private bool ReadBoolean(string param, bool defValue)
        {
            return ReadInt(param, defValue ? 1 : 0) != 0;
        }
        #endregion

        #region Properties...
        public int GetTimerOnline()
        {
            return ReadInt(MS_DATA_OBJECT_TIMER_ONLINE, 0);
        }
        public int GetTimerSuppress()
        {
            return ReadInt(MS_DATA_OBJECT_TIMER_SUPPRESS, 0);
        }
        public int GetTimerActivity()
        {
            return ReadInt(MS_DATA_OBJECT_TIMER_ACTIVITY, 0);
        }
        public int GetTimerLink()
        {
            return ReadInt(MS_DATA_OBJECT_TIMER_LINK, 0);
        }
        public int GetTimerDelayedAlarm()
        {
            // Unlike the other timers, a missing Tda key yields 120 rather than 0.
            return ReadInt(MS_DATA_OBJECT_TIMER_DELAYEDALARM, 120);
        }
        public int GetTimerKtsRestore()
        {
            // A missing Tkr key yields 300.
            return ReadInt(MS_DATA_OBJECT_TIMER_KTSRESTORE, 300);
        }
        public String GetSubLabel()
        {
            // A missing SubLabel key yields the string "-1", not an empty string.
            return ReadString(MS_DATA_OBJECT_SUBLABEL, "-1");
        }
        public String GetSubPath()
        {
            return ReadString(MS_DATA_OBJECT_SUBPATH, "");
        }
        public bool GetGprs1SrcTyp()
        {
            // Same non-zero test as ReadBoolean, written out with the integer read.
            if (ReadInt(MS_DATA_OBJECT_GPRS_1_SRC_TYP, 0) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any typ other than Gprs_1, Gprs_2 or Eth reads no key and returns false.
        /// </summary>
        public bool GetUseChannel(AlmeviaChannelTyp typ)
        {
            bool value = false;
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: value = ReadBoolean(MS_DATA_OBJECT_USE_GPRS_1, false); break;
                case AlmeviaChannelTyp.Gprs_2: value = ReadBoolean(MS_DATA_OBJECT_USE_GPRS_2, false); break;
                case AlmeviaChannelTyp.Eth: value = ReadBoolean(MS_DATA_OBJECT_USE_ETH, false); break;
            }
            return value;
        }
        public bool GetShlModeOnOffHide()
        {
            return ReadBoolean(MS_DATA_OBJECT_SHL_MODEONOFF_HIDE, false);
        }
        /// <summary>
        /// Any other typ returns 0 without reading a key; GetTimerFailedChannel below behaves the
        /// same way.
        /// </summary>
        public int GetTimerIndChannel(AlmeviaChannelTyp typ)
        {
            int value = 0;
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: value = ReadInt(MS_DATA_OBJECT_TIMER_IND_GPRS_1, 0); break;
                case AlmeviaChannelTyp.Gprs_2: value = ReadInt(MS_DATA_OBJECT_TIMER_IND_GPRS_2, 0); break;
                case AlmeviaChannelTyp.Eth: value = ReadInt(MS_DATA_OBJECT_TIMER_IND_ETH, 0); break;
            }
            return value;
        }
        public int GetTimerFailedChannel(AlmeviaChannelTyp typ)
        {
            int value = 0;
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: value = ReadInt(MS_DATA_OBJECT_TIMER_FAILED_GPRS_1, 0); break;
                case AlmeviaChannelTyp.Gprs_2: value = ReadInt(MS_DATA_OBJECT_TIMER_FAILED_GPRS_2, 0); break;
                case AlmeviaChannelTyp.Eth: value = ReadInt(MS_DATA_OBJECT_TIMER_FAILED_ETH, 0); break;
            }
            return value;
        }

        public String GetCidSenders()
        {
            return ReadString(MS_DATA_OBJECT_CID_SENDERS, "");
        }

        public int GetCidNumber()
        {
            return ReadInt(MS_DATA_OBJECT_CID_NUMBER, 0);
        }
        public int GetCidPartite()
        {
            return ReadInt(MS_DATA_OBJECT_CID_PARTITE, 0);
        }

        public String GetGeoLat()
        {
            // Coordinates are kept as text, so no number parsing happens here; a missing key
            // yields "0".
            return ReadString(MS_DATA_OBJECT_GEO_LAT, "0");
        }

        public String GetGeoLon()
        {
            return ReadString(MS_DATA_OBJECT_GEO_LON, "0");
        }

        public bool GetVisiAlarmConfirmed()
        {
            // This flag is stored inverted: a cleared 0x10 bit means true. With Butt=18 (0x12)
            // this returns false, and GetVisiRefresh and GetVisiReset return true.
            return (ReadInt(MS_DATA_OBJECT_VISI, 0x0) & 0x10) == 0;
        }

        public bool GetVisiGbr()
        {
            // Only this flag is stored directly: a set 0x08 bit means true. A missing Butt key (0)
            // gives false here and true for the four inverted flags.
            return (ReadInt(MS_DATA_OBJECT_VISI, 0x0) & 0x08) > 0;
        }

        public bool GetVisiRefresh()
        {
            // Inverted like 0x10: true when bit 0x01 is clear. GetVisiRetake (0x02) and
            // GetVisiReset (0x04) follow the same rule.
            return (ReadInt(MS_DATA_OBJECT_VISI, 0x0) & 0x01) == 0;
        }

        public bool GetVisiRetake()
        {
            return (ReadInt(MS_DATA_OBJECT_VISI, 0x0) & 0x02) == 0;
        }

        public bool GetVisiReset()
        {
            return (ReadInt(MS_DATA_OBJECT_VISI, 0x0) & 0x04) == 0;
        }

        #endregion

        #region Set properties
        public void SetTimerOnline(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_ONLINE, value);
        }
        public void SetTimerSuppress(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_SUPPRESS, value);
        }
        public void SetTimerActivity(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_ACTIVITY, value);
        }
        public void SetTimerLink(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_LINK, value);
        }
        public void SetTimerDelayedAlarm(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_DELAYEDALARM, value);
        }
        public void SetTimerKtsRestore(int value)
        {
            WriteInt(MS_DATA_OBJECT_TIMER_KTSRESTORE, value);
        }
        public void SetGprs1SrcTyp(bool value)
        {
            WriteInt(MS_DATA_OBJECT_GPRS_1_SRC_TYP, value ? 1 : 0);
        }
        /// <summary>
        /// Any other typ writes nothing, so no key is added. SetTimerIndChannel and
        /// SetTimerFailedChannel do the same.
        /// </summary>
        public void SetUseChannel(AlmeviaChannelTyp typ, bool value)
        {
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: WriteBoolean(MS_DATA_OBJECT_USE_GPRS_1, value); break;
                case AlmeviaChannelTyp.Gprs_2: WriteBoolean(MS_DATA_OBJECT_USE_GPRS_2, value); break;
                case AlmeviaChannelTyp.Eth: WriteBoolean(MS_DATA_OBJECT_USE_ETH, value); break;
            }
        }
        public void SetShlModeOnOffHide(bool value)
        {
            WriteBoolean(MS_DATA_OBJECT_SHL_MODEONOFF_HIDE, value);
        }
        public void SetTimerIndChannel(AlmeviaChannelTyp typ, int value)
        {
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: WriteInt(MS_DATA_OBJECT_TIMER_IND_GPRS_1, value); break;
                case AlmeviaChannelTyp.Gprs_2: WriteInt(MS_DATA_OBJECT_TIMER_IND_GPRS_2, value); break;
                case AlmeviaChannelTyp.Eth: WriteInt(MS_DATA_OBJECT_TIMER_IND_ETH, value); break;
            }
        }
        public void SetTimerFailedChannel(AlmeviaChannelTyp typ, int value)
        {
            switch (typ)
            {
                case AlmeviaChannelTyp.Gprs_1: WriteInt(MS_DATA_OBJECT_TIMER_FAILED_GPRS_1, value); break;
                case AlmeviaChannelTyp.Gprs_2: WriteInt(MS_DATA_OBJECT_TIMER_FAILED_GPRS_2, value); break;
                case AlmeviaChannelTyp.Eth: WriteInt(MS_DATA_OBJECT_TIMER_FAILED_ETH, value); break;
            }
        }
        public void SetCidSenders(String value)
        {
            WriteString(MS_DATA_OBJECT_CID_SENDERS, value);
        }
        public void SetCidNumber(int value)
        {
            WriteInt(MS_DATA_OBJECT_CID_NUMBER, value);
        }
        public void SetCidPartite(int value)
        {
            WriteInt(MS_DATA_OBJECT_CID_PARTITE, value);
        }
        public void SetGeoLat(String value)
        {
            WriteString(MS_DATA_OBJECT_GEO_LAT, value);
        }
        public void SetGeoLon(String value)
        {
            WriteString(MS_DATA_OBJECT_GEO_LON, value);
        }

        /// <summary>
        /// Read-modify-write of the shared Butt integer. Because of the inverted storage, true
        /// clears bit 0x10 and false sets it. Example: 0x12 with true becomes 0x02.
        /// </summary>
        public void SetVisiAlarmConfirmed(bool value)
        {
            var v = ReadInt(MS_DATA_OBJECT_VISI, 0x0);
            if (value)
            {
                v &= ~0x10;
            }
            else
            {
                v |= 0x10;
            }
            WriteInt(MS_DATA_OBJECT_VISI, v);
        }

        /// <summary>
        /// Direct storage, so true sets bit 0x08 and false clears it. The other four flag bits are
        /// read back and written again unchanged.
        /// </summary>
        public void SetVisiGbr(bool value)
        {
            var v = ReadInt(MS_DATA_OBJECT_VISI, 0x0);
            if (value)
            {
                v |= 0x08;
            }
            else
            {
                v &= ~0x08;
            }
            WriteInt(MS_DATA_OBJECT_VISI, v);
        }

        /// <summary>
        /// Inverted like SetVisiAlarmConfirmed: true clears bit 0x01. SetVisiRetake (0x02) and
        /// SetVisiReset (0x04) below use the same pattern.
        /// </summary>
        public void SetVisiRefresh(bool value)
        {
            var v = ReadInt(MS_DATA_OBJECT_VISI, 0x0);
            if (value)
            {
                v &= ~0x01;
            }
            else
            {
                v |= 0x01;
            }
            WriteInt(MS_DATA_OBJECT_VISI, v);
        }
        public void SetVisiRetake(bool value)
        {
            var v = ReadInt(MS_DATA_OBJECT_VISI, 0x0);
            if (value)
            {
                v &= ~0x02;
            }
            else
            {
                v |= 0x02;
            }
            WriteInt(MS_DATA_OBJECT_VISI, v);
        }
        public void SetVisiReset(bool value)
        {
            var v = ReadInt(MS_DATA_OBJECT_VISI, 0x0);
            if (value)
            {
                v &= ~0x04;
            }
            else
            {
                v |= 0x04;
            }
            WriteInt(MS_DATA_OBJECT_VISI, v);
        }
        /// <summary>
        /// There is no matching setter for SubLabel; only SubPath can be written here.
        /// </summary>
        public void SetSubPath(string value)
        {
            WriteString(MS_DATA_OBJECT_SUBPATH, value);
        }
        #endregion

    }
}
