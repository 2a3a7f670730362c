/*
 * Holds one row of the device table in memory. The DataRow constructor fills every field through
 * Load, while the typed constructor builds a new device with default values that DbDeviceList then
 * inserts. The stored type number is the device type enum value shifted up by
 * MS_DEVICE_TYPE_OLD_OFFSET. GetDeviceTyp undoes that shift, and maps values below the offset
 * through a fixed table of older numbers instead. CompareTo lets callers sort items by a property
 * chosen by name.
 */
using System;
using System.Data;

namespace SharpLib
{
	public class DbDeviceItem
    {
        // ---------------------------------------------------------------------
        // Константы
        // ---------------------------------------------------------------------
		const int MS_DEVICE_TYPE_OLD_OFFSET = 1000;

        /// <summary>
        /// MS_DEVICE_GENERIC equals the offset, so GetDeviceTyp turns it into enum value 0.
        /// MS_DEVICE_GBR turns into 1256 - 1000 = 256.
        /// </summary>
        public const int MS_DEVICE_GENERIC = 1000;
        public const int MS_DEVICE_GBR = 1256;

        /// <summary>
        /// These are the old type numbers, all below the offset. A row that holds one of them is
        /// read by the switch in GetDeviceTyp rather than by subtraction. Value 0, and any unlisted
        /// value below the offset, fall back to Mirag_C4_01, which is the same result as value 1.
        /// </summary>
        const int MS_DEVICE_TYPE_OLD_ALMEVIA = 0;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_C4 = 1;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M8_GSM = 2;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_T4 = 3;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M8_CDMA = 4;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M4_02 = 5;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M8_02 = 6;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_T4_02 = 7;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M4_03 = 8;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_M8_03 = 9;
        const int MS_DEVICE_TYPE_OLD_ALMEVIA_KTC_01 = 10;

        // -------------------------------------------------------------------------
        // Константы
        // -------------------------------------------------------------------------
        public const string TABLE_NAME = "device";
        /// <summary>
        /// Key column name. Load reads the id from it, and DbDeviceList passes it to the insert
        /// builder.
        /// </summary>
        public const string PRIMARY_KEY = "device_id";

        // -------------------------------------------------------------------------
        // Переменные
        // -------------------------------------------------------------------------
        int _id;
        int _serial;
        /// <summary>
        /// Keeps the raw stored number, which may be in the shifted or the old scheme. Read
        /// GetDeviceTyp to get the enum.
        /// </summary>
        int _typ;
        int _state;
        int _flags;
        string _name;
        string _desc;
        string _pass;
        string _settings;
        string _info;
        string _signal;
        /// <summary>
        /// Raw device_data buffer. A new item starts with an empty array, so Data.Length is 0 when
        /// it is inserted.
        /// </summary>
        byte[] _data;
        DateTime _captureTime;

        // -------------------------------------------------------------------------
        // Свойства
        // -------------------------------------------------------------------------
        public int Id { get { return _id; } set { _id = value; } }
        public int Serial { get { return _serial; } set { _serial = value; } }
        public int Typ { get { return _typ; } set { _typ = value; } }
        public int State { get { return _state; } set { _state = value; } }
        public int Flags { get { return _flags; } set { _flags = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Desc { get { return _desc; } set { _desc = value; } }
        public string Pass { get { return _pass; } set { _pass = value; } }
        public string Settings { get { return _settings; } set { _settings = value; } }
        public string Info { get { return _info; } set { _info = value; } }
        public string Signal { get { return _signal; } set { _signal = value; } }
        public DateTime CaptureTime { get { return _captureTime; } set { _captureTime = value; } }
        public byte[] Data { get { return _data; } set { _data = value; } }

        // ---------------------------------------------------------------------
        // Конструктор
        // ---------------------------------------------------------------------
        public DbDeviceItem(MirevelDeviceTyp typ, int serial, string name, string desc)
        {
            // Builds an item that is not yet stored. _id stays 0 until DbDeviceList.Insert assigns
            // the key returned by the database.
            _serial = serial;
            // Stores the enum shifted by the offset. For example, enum value 3 becomes 1003, so it
            // never collides with the old numbers 0 to 10.
            _typ = (int)typ + MS_DEVICE_TYPE_OLD_OFFSET;
            _state = 0;
            _flags = 0;
            _name = name;
            _desc = desc;
            // Every new device gets the same fixed default password and empty text fields, so no
            // column is written as null.
            _pass = "11111";
            _settings = "";
            _info = "";
            _signal = "";
            _data = new byte[0];
            // Capture time is the local time at construction.
            _captureTime = DateTime.Now;
        }
        public DbDeviceItem(DataRow row)
        {
            // Every field comes from a column of the row, so the column names used in Load must
            // exist in the device table.
            Load(row);
        }
        public MirevelDeviceTyp GetDeviceTyp()
        {
            // Values at or above the offset belong to the shifted scheme. Anything below it,
            // negatives included, goes through the old table.
            if (_typ < MS_DEVICE_TYPE_OLD_OFFSET)
            {
                switch (_typ)
                {
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_C4: return MirevelDeviceTyp.Mirag_C4_01;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M8_GSM: return MirevelDeviceTyp.Mirag_M8_01;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_T4: return MirevelDeviceTyp.Mirag_T4_01;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M8_CDMA: return MirevelDeviceTyp.Mirag_CDMA;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M4_02: return MirevelDeviceTyp.Mirag_M4_02;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M8_02: return MirevelDeviceTyp.Mirag_M8_02;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_T4_02: return MirevelDeviceTyp.Mirag_T4_02;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M4_03: return MirevelDeviceTyp.Mirag_M4_03;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_M8_03: return MirevelDeviceTyp.Mirag_M8_03;
                    case MS_DEVICE_TYPE_OLD_ALMEVIA_KTC_01: return MirevelDeviceTyp.Mirag_KTS_01;

                    case MS_DEVICE_TYPE_OLD_ALMEVIA:
                    default:
                        return MirevelDeviceTyp.Mirag_C4_01;
                }
            }
            // Undoes the constructor's shift: stored 1003 gives enum value 3. The cast accepts any
            // int, whether or not it names an enum member.
            return (MirevelDeviceTyp)(_typ - MS_DEVICE_TYPE_OLD_OFFSET);
        }
        void Load(DataRow row)
        {
            // The key and the serial come from device_id and device_number, which differ from the
            // property names. Each value goes through the row's ToIntEx, ToStringEx, ToDateTimeEx
            // or ToBufferEx extension.
            _id = row.ToIntEx(DbDeviceItem.PRIMARY_KEY);
            _serial = row.ToIntEx("device_number");
            _typ = row.ToIntEx("type");
            _state = row.ToIntEx("state");
            _flags = row.ToIntEx("flags");
            _name = row.ToStringEx("name");
            _desc = row.ToStringEx("description");
            _pass = row.ToStringEx("password");
            _captureTime = row.ToDateTimeEx("capture_time");
            _settings = row.ToStringEx("settings");
            _data = row.ToBufferEx("device_data");
            _info = row.ToStringEx("device_info");
            _signal = row.ToStringEx("signal_info");
        }
        DataRow Save()
        {
			return null;
        }

        // ---------------------------------------------------------------------
        // Сравнение с заданным полем объекта по имени поля
        // ---------------------------------------------------------------------
        public int CompareTo(DbDeviceItem x, string field)
        {
            // Returns the sign of comparing this item's named property with that of x. Strings use
            // string.CompareTo, which is culture-sensitive. An unknown name, and Info or Data
            // (which are not listed), give 0, so a sort treats items as equal on those.
            switch (field)
            {
                case "Id": return Id.CompareTo(x.Id);
                case "Serial": return Serial.CompareTo(x.Serial);
                case "Typ": return Typ.CompareTo(x.Typ);
                case "State": return State.CompareTo(x.State);
                case "Flags": return Flags.CompareTo(x.Flags);
                case "Name": return Name.CompareTo(x.Name);
                case "Desc": return Desc.CompareTo(x.Desc);
                case "Pass": return Pass.CompareTo(x.Pass);
                case "Settings": return Settings.CompareTo(x.Settings);
                case "Signal": return Signal.CompareTo(x.Signal);
                case "CaptureTime": return CaptureTime.CompareTo(x.CaptureTime);
                default: break;
            }
            return 0;
        }

    } // End of class DbDeviceItem
}
