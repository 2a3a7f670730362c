/*
 * Holds one row of the objectgroup table. The DataRow constructor copies every column through
 * Load. The value constructor prepares a new group that DbGroupList inserts and then gives its
 * key. CompareTo lets a caller sort groups by a property chosen by name.
 */
using System;
using System.Data;

namespace SharpLib
{
    public class DbGroupItem
    {
        // ---------------------------------------------------------------------
        // Константы
        // ---------------------------------------------------------------------
        public const string TABLE_NAME = "objectgroup";
        /// <summary>
        /// Key column. Load reads it, and DbGroupList hands it to the insert builder.
        /// </summary>
        public const string PRIMARY_KEY = "group_id";

        // ---------------------------------------------------------------------
        // Внутренние переменные
        // ---------------------------------------------------------------------
        int _id;
        int _number;
        /// <summary>
        /// Starts equal to _number for a new group but is stored in its own column, so the two can
        /// differ for loaded rows.
        /// </summary>
        int _extNumber;
        string _name;
        string _desc;
        int _typ;
        string _settings;
        int _autoprocess;
        int _serverId;

        // -------------------------------------------------------------------------
        // Свойства
        // -------------------------------------------------------------------------
        public int Id { get { return _id; } set { _id = value; } }
        public int Number { get { return _number; } set { _number = value; } }
        public int ExtNumber { get { return _extNumber; } set { _extNumber = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Desc { get { return _desc; } set { _desc = value; } }
        public int Typ { get { return _typ; } set { _typ = value; } }
        public string Settings { get { return _settings; } set { _settings = value; } }
        public int Autoprocess { get { return _autoprocess; } set { _autoprocess = value; } }
        public int ServerId { get { return _serverId; } set { _serverId = value; } }

        // ---------------------------------------------------------------------
        // Конструктор
        // ---------------------------------------------------------------------
        public DbGroupItem(DataRow row)
        {
            Load(row);
        }
        public DbGroupItem(int number, string name, string desc, int autoprocess)
        {
            // Id 0 marks a group not yet stored, and DbGroupList.Insert replaces it with the
            // database key. Type and server id start at 0, and settings start empty, so no column
            // is written as null.
            _id = 0;
            _number = number;
            _extNumber = number;
            _name = name;
            _desc = desc;
            _typ = 0;
            _settings = "";
            _autoprocess = autoprocess;
            _serverId = 0;
        }

        // ---------------------------------------------------------------------
        // Работа с датой из БД
        // ---------------------------------------------------------------------
        void Load(DataRow row)
		{
			// Column names here must match the objectgroup table. group_number feeds Number and
			// group_ext_number feeds ExtNumber.
			_id = row.ToIntEx(DbGroupItem.PRIMARY_KEY);
			_number = row.ToIntEx("group_number");
			_extNumber = row.ToIntEx("group_ext_number");
			_name = row.ToStringEx("name");
			_desc = row.ToStringEx("description");
			_typ = row.ToIntEx("group_type");
			_settings = row.ToStringEx("settings");
			_autoprocess = row.ToIntEx("autoprocess");
			_serverId = row.ToIntEx("server_id");
		}

        // ---------------------------------------------------------------------
        // Сравнение с заданным полем объекта по имени поля
        // ---------------------------------------------------------------------
        public int CompareTo(DbGroupItem x, string field)
        {
            // Gives the sign of comparing this item's named property with that of x. Strings use
            // culture-sensitive string.CompareTo. Any unlisted name returns 0, so sorting by it
            // treats all items as equal.
            switch (field)
            {
                case "Id": return Id.CompareTo( x.Id );
                case "Number": return Number.CompareTo( x.Number );
                case "ExtNumber": return ExtNumber.CompareTo(x.ExtNumber);
                case "Name": return Name.CompareTo( x.Name );
                case "Desc": return Desc.CompareTo(x.Desc);
                case "Typ": return Typ.CompareTo(x.Typ);
                case "Settings": return Settings.CompareTo(x.Settings);
                case "Autoprocess": return Autoprocess.CompareTo(x.Autoprocess);
                case "ServerId": return ServerId.CompareTo(x.ServerId);
                default: break;
            }
            return 0;
        }

    } // End of class
}
