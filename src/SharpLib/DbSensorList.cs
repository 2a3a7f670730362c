/*
 * Maps rows of the sensor table to DbSensorItem objects and writes changes back through SQL text
 * built by PostgreSqlBuilder. DbSensorList loads all rows at once, and its insert and delete calls
 * change the table first, touching the in-memory collection only after the database call succeeds.
 * It also builds per-object sensor lists sorted by Number, either sharing the loaded items or as
 * detached copies, which the provider's comparison uses.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace SharpLib
{
    public class DbSensorItem
    {
        public const string TABLE_NAME = "sensor";

        /// <summary>
        /// Internal so that DbSensorList.Insert can attach the connection to an item made by the
        /// field-based constructor, which leaves it unset. Save needs it set.
        /// </summary>
        internal DatabasePostgre _database;
        private int _id;
        private int _objectId;
        private int _number;
        private DbSensorItemTyp _typ;
        private int _state;
        private int _flags;
        private string _name;
        private string _settings;
        private string _guid;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }
        public DbSensorItemTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        /// <summary>
        /// Maps the sensor type to a fixed Russian display label. Any other value, including an
        /// unknown integer cast from the type column, gets the fallback label.
        /// </summary>
        public string ShlType
        {
            get
            {
                if( _typ == DbSensorItemTyp.GuardArea_1 )
                {
                    return "Периметр";
                }
                else if( _typ == DbSensorItemTyp.GuardArea_2 )
                {
                    return "Объемный";
                }
                else if( _typ == DbSensorItemTyp.Fire )
                {
                    return "Пожарный дымовой";
                }
                else if( _typ == DbSensorItemTyp.AlarmButton )
                {
                    return "Тревожная кнопка";
                }
                else if( _typ == DbSensorItemTyp.Tech )
                {
                    return "Технологический";
                }
                else if( _typ == DbSensorItemTyp.FireHeat )
                {
                    return "Пожарный тепловой";
                }
                else if( _typ == DbSensorItemTyp.FireButton )
                {
                    return "Пожарный ручной";
                }
                else if( _typ == DbSensorItemTyp.Entrance )
                {
                    return "Входная зона";
                }
                else if ( _typ == DbSensorItemTyp.Curtain )
                {
                    return "Штора";
                }
                else if( _typ == DbSensorItemTyp.Glass )
                {
                    return "Разбитие стекла";
                }
                return "Не задан";
            }
        }

        public int State
        {
            get { return _state; }
            set { _state = value; }
        }
        public int Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }
        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public EnumCompareState CompareState { get; set; }

        public DbSensorItem(DatabasePostgre database, DataRow row)
        {
            CompareState = EnumCompareState.Unknown;
            _database = database;
            Load(row);
        }
        /// <summary>
        /// Item built in memory with Id 0, zero state and flags, and empty settings and guid; it
        /// has no database until one is assigned.
        /// </summary>
        public DbSensorItem(int objectId, int number, DbSensorItemTyp typ, string name)
        {
            CompareState = EnumCompareState.Unknown;
            _id = 0;
            _objectId = objectId;
            _number = number;
            _typ = typ;
            _state = 0;
            _flags = 0;
            _name = name;
            _settings = "";
            _guid = "";
        }
        private void Load(DataRow row)
        {
            _id = row.ToIntEx("sensor_id");
            _objectId = row.ToIntEx("object_id");
            _number = row.ToIntEx("sensor_number");
            // The stored integer is cast without a range check, so values outside the enum are
            // kept as they are.
            _typ = (DbSensorItemTyp)row.ToIntEx("type");
            _state = row.ToIntEx("state");
            _flags = row.ToIntEx("flags");
            _name = row.ToStringEx("name");
            _settings = row.ToStringEx("settings");
            _guid = row.ToStringEx("sensor_guid");
        }

        /// <summary>
        /// Compares by the property named in field. Any other name returns 0, so the two items
        /// count as equal for that field.
        /// </summary>
        public int CompareTo(DbSensorItem x, string field)
        {
            switch (field)
            {
                case "Id":
                    return Id.CompareTo(x.Id);
                case "ObjectId":
                    return ObjectId.CompareTo(x.ObjectId);
                case "Number":
                    return Number.CompareTo(x.Number);
                case "Typ":
                    return Typ.CompareTo(x.Typ);
                case "State":
                    return State.CompareTo(x.State);
                case "Flags":
                    return Flags.CompareTo(x.Flags);
                case "Name":
                    return Name.CompareTo(x.Name);
                case "Settings":
                    return Settings.CompareTo(x.Settings);
                case "Guid":
                    return Guid.CompareTo(x.Guid);
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// sensor_id is left out, so the same column set serves both insert and update; the id goes
        /// in as the WHERE clause in Save or as the column named to GetInsertText in Insert.
        /// </summary>
        public PostgreSqlBuilder GetBuilder()
        {
            PostgreSqlBuilder builder = new PostgreSqlBuilder(TABLE_NAME);
            builder.Add("object_id", ObjectId);
            builder.Add("sensor_number", Number);
            builder.Add("type", (int)Typ);
            builder.Add("state", State);
            builder.Add("flags", Flags);
            builder.Add("name", Name);
            builder.Add("settings", Settings);
            builder.Add("sensor_guid", Guid);
            return builder;
        }

        /// <summary>
        /// Success means ExecuteNonQuery did not return -1, so an update that matches no row, for
        /// example on an item whose Id is still 0, also reports true.
        /// </summary>
        public bool Save()
        {
            PostgreSqlBuilder builder = GetBuilder();
            builder.AddWhere("sensor_id", _id);
            string sql = builder.GetUpdateText();
            int result = _database.ExecuteNonQuery(sql);
            if (result != -1)
            {
                return true;
            }
            return false;
        }
    }

    public class DbSensorList
    {
        private DatabasePostgre _database;
        private ObservableCollection<DbSensorItem> _items;

        public ObservableCollection<DbSensorItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public DbSensorList(DatabasePostgre database)
        {
            _database = database;
            _items = new ObservableCollection<DbSensorItem>();
        }

        /// <summary>
        /// Replaces the collection with a new instance before querying. A null table therefore
        /// leaves Items empty and returns false, and anything holding the previous collection keeps
        /// the old items.
        /// </summary>
        public bool Load()
        {
            _items = new ObservableCollection<DbSensorItem>();
            DataTable table = _database.ExecuteGetTable("Select * from sensor");
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    DbSensorItem item = new DbSensorItem(_database, row);
                    _items.Add(item);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The scalar result of the insert is unboxed as int and used as the new Id; the item joins
        /// Items only when that result is non-null, otherwise null is returned.
        /// </summary>
        public DbSensorItem Insert(int objectId, int number, DbSensorItemTyp typ, string name)
        {
            DbSensorItem item = new DbSensorItem(objectId, number, typ, name);
            item._database = _database;
            string sql = item.GetBuilder().GetInsertText("sensor_id");
            object obj = _database.ExecuteScalar(sql);
            if (obj != null)
            {
                item.Id = (int)obj;
                _items.Add(item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Inserts count sensors numbered from sensorFrom, named by number; for example, sensorFrom
        /// 5 and count 3 give sensors 5, 6 and 7. The first failure returns false, and sensors
        /// inserted before it stay. A count of zero or less inserts nothing and returns true.
        /// </summary>
        public bool InsertRange(int objectId, DbSensorItemTyp typ, int sensorFrom, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int addingSensor = sensorFrom + i;
                string name = "Шлейф " + addingSensor.ToString();
                if (Insert(objectId, addingSensor, typ, name) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The item is removed from Items only after the DELETE reports success, so a failed delete
        /// leaves the list matching the table.
        /// </summary>
        public bool Delete(DbSensorItem item)
        {
            PostgreSqlBuilder builder = new PostgreSqlBuilder(DbSensorItem.TABLE_NAME);
            builder.AddWhere("sensor_id", item.Id);
            string sql = builder.GetDeleteText();
            int result = _database.ExecuteNonQuery(sql);
            if (result != -1)
            {
                _items.Remove(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// -1 for either bound means no limit on that side. For example, objectId 7 with -1 and 4
        /// deletes every sensor of object 7 numbered 4 or less.
        /// </summary>
        public bool DeleteRange(int objectId, int sensorFrom, int sensorTo)
        {
            if (sensorFrom == -1)
            {
                sensorFrom = int.MinValue;
            }
            if (sensorTo == -1)
            {
                sensorTo = int.MaxValue;
            }
            // Matches are collected first because Delete removes from _items, and changing an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            List<DbSensorItem> lstDelete = new List<DbSensorItem>();
            foreach (DbSensorItem item in _items)
            {
                if (item.ObjectId == objectId && item.Number >= sensorFrom && item.Number <= sensorTo)
                {
                    lstDelete.Add(item);
                }
            }
            foreach (DbSensorItem item in lstDelete)
            {
                if (!Delete(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Insertion sort by ascending Number over the matching sensors. For example, numbers met
        /// in the order 3, 1, 2 give [3], then [1, 3], then [1, 2, 3].
        /// </summary>
        public List<DbSensorItem> BuildListByObjectId(int objectId, bool isCopy)
        {
            List<DbSensorItem> lst = new List<DbSensorItem>();
            foreach (DbSensorItem item in _items)
            {
                if (item.ObjectId == objectId)
                {
                    int index = 0;
                    foreach (DbSensorItem itemIndex in lst)
                    {
                        // Stopping at the first equal Number puts a later duplicate ahead of the
                        // one already in the list.
                        if (itemIndex.Number >= item.Number)
                        {
                            break;
                        }
                        index++;
                    }
                    // Copies carry only ObjectId, Number, Typ and Name, and have Id 0 and no
                    // database. Without isCopy, the returned items are the same instances held in
                    // Items.
                    if (isCopy)
                    {
                        DbSensorItem newItem = new DbSensorItem(item.ObjectId, item.Number, item.Typ, item.Name);
                        lst.Insert(index, newItem);
                    }
                    else
                    {
                        lst.Insert(index, item);
                    }
                }
            }
            return lst;
        }
    }
}
