/*
 * Manages one PostgreSQL database through a single DatabasePostgre instance. It works out the
 * schema version from which tables and columns exist, reports size and row counts, and runs
 * create, migrate, backup, restore and delete. The constructor reads the migration list from an
 * XML resource. ExecuteMigrations and CreateDatabase store the version bounds in fields, then open
 * a modal WindowProcess whose callback walks that list and writes progress into the same window;
 * the database callback writes there too. Two in-code repair commands and a comparison against a
 * second provider work on the object and sensor lists, which all share the one DatabasePostgre.
 */
using System.Collections.Generic;
using System.Xml;

namespace SharpLib
{
    public class AlmeviaDbProvider
    {
        private const string SQL_GET_VERSION = "SELECT * " ;
        private const string MIGRATIONS_FILE = "Source/SharpLib/Mirevel/Pcn/Data/Migrations.xml"; 
        private const string OBJECT_TABLE_NAME = "object";
        private DatabasePostgre _database;
        private WindowProcess _windowProcess;
        /// <summary>
        /// Held in XML document order. SearchMigrationIndex and OnExecuteMigration treat list
        /// positions as the order in which migrations apply; the Index attribute is stored but not
        /// used for ordering here.
        /// </summary>
        private List<DbMigrationItem> _migrations;
        /// <summary>
        /// Null when the database or its object table is absent, because GetVersionDatabase returns
        /// null in that case.
        /// </summary>
        private string _mgsVersion;
        private long _mgsSize;
        /// <summary>
        /// _fromVersion and _toVersion pass the bounds to OnExecuteMigration, which runs later as a
        /// modal callback. A null or unmatched _fromVersion starts at the first migration; a null
        /// or unmatched _toVersion runs through the last one.
        /// </summary>
        private string _fromVersion;
        private string _toVersion;

        /// <summary>
        /// Each list gets the same _database in the constructor, so they all query through the same
        /// DatabasePostgre instance as the provider.
        /// </summary>
        private DbDeviceList _devices;
        private DbObjectList _objects;
        private DbGroupList _groups;
        private DbSensorList _sensors;
        private DbStaffList _staffs;
        private DbPlanList _plans;

        public DatabasePostgre Database
        {
            get { return _database; }
        }

        public List<DbMigrationItem> Migrations
        {
            get { return _migrations; }
        }

        public string MgsVersion
        {
            get { return _mgsVersion; }
            set { _mgsVersion = value; }
        }

        public long MgsSize
        {
            get { return _mgsSize; }
            set { _mgsSize = value; }
        }

        /// <summary>
        /// Not cached: every read runs a count query against the database.
        /// </summary>
        public int ObjectsCount
        {
            get { return GetObjectsCount(); }
        }

        public int DevicesCount
        {
            get { return GetDevicesCount(); }
        }

        public DbDeviceList Devices
        {
            get { return _devices; }
            set { _devices = value; }
        }
        public DbObjectList Objects
        {
            get { return _objects; }
            set { _objects = value; }
        }
        public DbGroupList Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }
        public DbSensorList Sensors
        {
            get { return _sensors; }
            set { _sensors = value; }
        }
        public DbStaffList Staffs
        {
            get { return _staffs; }
            set { _staffs = value; }
        }
        public DbPlanList Plans
        {
            get { return _plans; }
            set { _plans = value; }
        }

        /// <summary>
        /// The database callback is wired before anything runs, so messages raised during later
        /// operations reach OnCallbackDatabase. Migrations are loaded here, so the list is ready
        /// before any migrate or create call.
        /// </summary>
        public AlmeviaDbProvider()
        {
            _database = new DatabasePostgre();
            _database.Login = "";
            _database.Pass = "";
            _database.BaseName = "";
            _database.Callback = OnCallbackDatabase;

            LoadMigrations();

            _devices = new DbDeviceList(_database);
            _objects = new DbObjectList(_database);
            _groups = new DbGroupList(_database);
            _sensors = new DbSensorList(_database);
            _staffs = new DbStaffList(_database);
            _plans = new DbPlanList(_database);
        }

        public void Init()
        {
            UpdateDatabaseInfo();
        }

        /// <summary>
        /// Called after migrate, create and delete so that MgsVersion and MgsSize match the
        /// database as it now stands.
        /// </summary>
        public void UpdateDatabaseInfo()
        {
            MgsVersion = GetVersionDatabase();
            MgsSize = GetSizeDatabase();
        }

        /// <summary>
        /// Probes newest markers first, and the first hit decides. Only the databaseinfo, 2.0 and
        /// 1.12 results pass through CheckedDBVersion, which can lower them; 1.10 and older are
        /// returned as detected. For example, a schema with a shift table but no databaseinfo table
        /// yields "2.0" before any deeper check.
        /// </summary>
        private string GetVersionDatabase()
        {
            // With no database of that name, or no object table in it, the whole cascade is
            // skipped and null is returned.
            if (_database.IsPresentDatabase(_database.BaseName) && _database.IsPresentTable(OBJECT_TABLE_NAME))
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Определение версии базы: " + _database.BaseName);

                if (_database.IsPresentTable("databaseinfo"))
                {
                    // The stored version string is passed on unparsed, so any value other than
                    // 1.9, 1.10 or 1.12 triggers every check in CheckedDBVersion.
                    string sql = "SELECT version from databaseinfo";
                    object obj = _database.ExecuteScalar(sql);
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена из databaseinfo: " + (string)obj);
                    return this.CheckedDBVersion((string)obj);
                }
                if (_database.IsPresentTable("shift"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице shift: 2.0");
                    return this.CheckedDBVersion("2.0");
                }
                if (_database.IsPresentColumn("sensor", "sensor_guid"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице sensor, столбец sensor_guid: 1.12");
                    return this.CheckedDBVersion("1.12");
                }
                if (_database.IsPresentColumn("event", "device_addr"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице event, столбец device_addr: 1.10");
                    return "1.10";
                }
                if (_database.IsPresentColumn("objectgroup", "group_ext_number"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице objectgroup, столбец group_ext_number: 1.9");
                    return "1.9";
                }
                if (_database.IsPresentTable("objectschedule"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице objectschedule: 1.8");
                    return "1.8";
                }
                if (_database.IsPresentColumn(OBJECT_TABLE_NAME, "object_ext_number"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице object, столбец object_ext_number: 1.7");
                    return "1.7";
                }
                if (_database.IsPresentTable("contactid"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице contactid: 1.6");
                    return "1.6";
                }
                if (_database.IsPresentColumn("objectgroup", "autoprocess"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена по таблице objectgroup, столбец autoprocess: 1.5");
                    return "1.5";
                }
                // None of the newer markers matched, so the oldest known version is assumed.
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия получена как минимальная из доступных: 1.4");
                return "1.4";
            }
            return null;
        }

        /// <summary>
        /// Checks that the remaining schema changes of each version level up to verToCheck are
        /// present, and returns the highest level whose changes are all present, down to 1.9. Every
        /// check logs its outcome. All checks run before any decision, so the log lists every
        /// missing item, not only the first.
        /// </summary>
        private string CheckedDBVersion(string verToCheck)
        {
            bool isPresent20 = true;

            // Which blocks run depends on verToCheck. "1.9" runs none, "1.10" runs only the 1.10
            // block, "1.12" runs the 1.12 and 1.10 blocks, and any other string, such as "2.0" or
            // a databaseinfo value, runs all three.
            if (verToCheck != "1.9" && verToCheck != "1.10" && verToCheck != "1.12")
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Проверки остальных изменений версии 2.0");
                if (this._database.IsPresentTable("shift"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть таблица shift");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет таблицы shift");
                    isPresent20 = false;
                }
                if (this._database.IsPresentTable("deviceinfo"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть таблица deviceinfo");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет таблицы deviceinfo");
                    isPresent20 = false;
                }
                if (this._database.IsPresentColumn("object", "gbr"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка gbr в таблице object");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки gbr в таблице object");
                    isPresent20 = false;
                }
                if (this._database.IsPresentColumn("device", "signal_info"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка signal_info в таблице device");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки signal_info в таблице device");
                    isPresent20 = false;
                }
                if (this._database.IsPresentColumn("event", "shift_id"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка shift_id в таблице event");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки shift_id в таблице event");
                    isPresent20 = false;
                }
                if (this._database.IsPresentColumn("event", "channel_net"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка channel_net в таблице event");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки channel_net в таблице event");
                    isPresent20 = false;
                }
                if (this._database.IsPresentColumn("event", "event_create_time"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка event_create_time в таблице event");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки event_create_time в таблице event");
                    isPresent20 = false;
                }
            }
            bool isPresent112 = true;
            if (verToCheck != "1.9" && verToCheck != "1.10")
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Проверки остальных изменений версии 1.12");
                if (this._database.IsPresentColumn("sensor", "sensor_guid"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка sensor_guid в таблице sensor");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки sensor_guid в таблице sensor");
                    isPresent112 = false;
                }
                if (this._database.IsPresentColumn("object", "object_guid"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка object_guid в таблице object");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки object_guid в таблице object");
                    isPresent112 = false;
                }
            }
            bool isPresent110 = true;
            if (verToCheck != "1.9")
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Проверки остальных изменений версии 1.10");
                if (this._database.IsPresentColumn("event", "device_addr"))
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Есть колонка device_addr в таблице event");
                }
                else
                {
                    Tracer.TraceMod(DebugLevel.Error, "Database", 0, "Нет колонки device_addr в таблице event");
                    isPresent110 = false;
                }
            }
            // The lowest failing level wins. For example, "2.0" with device_addr present but
            // object_guid missing fails only isPresent112, so "1.10" is returned. If device_addr
            // were also missing, "1.9" would be returned even though the 2.0 checks ran.
            if (!isPresent110)
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия при детальной проверке снижена с " + verToCheck + " до 1.9");
                return "1.9";
            }
            if (!isPresent112)
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия при детальной проверке снижена с " + verToCheck + " до 1.10");
                return "1.10";
            }
            if (!isPresent20)
            {
                Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Версия при детальной проверке снижена с " + verToCheck + " до 1.12");
                return "1.12";
            }
            // Returned as passed when every check that ran succeeded, so a databaseinfo version
            // keeps its exact text.
            return verToCheck;
        }

        private long GetSizeDatabase()
        {
            return _database.GetDatabaseSize();
        }

        private int GetObjectsCount()
        {
            // Counts non-null object_id values in the object table.
            string sql = string.Format("select count(object_id) from {0}", OBJECT_TABLE_NAME);
            object obj = _database.ExecuteScalar(sql);
            if (obj != null)
            {
                // The scalar is unboxed as long before narrowing to int, so the count must arrive
                // boxed as a long; a null result reports zero.
                return (int)((long)obj);
            }
            return 0;
        }

        private int GetDevicesCount()
        {
            string sql = string.Format("select count(device_id) from {0}", "device");
            object obj = _database.ExecuteScalar(sql);
            if (obj != null)
            {
                return (int)((long)obj);
            }
            return 0;
        }

        /// <summary>
        /// Forwards the text payload of every database event to the current process window. It
        /// therefore depends on _windowProcess having been set by one of the modal operations; the
        /// event kind is not used.
        /// </summary>
        private void OnCallbackDatabase(object sender, DatabaseEvent evt, object data)
        {
            string txt = (string)data;
            WindowProcessMessage msg = new WindowProcessMessage(WindowProcessMessageTyp.Blank, txt, "");
            _windowProcess.AddMessage(msg);
        }

        /// <summary>
        /// Result is reported in the shared window only; MgsVersion and MgsSize are not refreshed
        /// after a restore.
        /// </summary>
        private void OnExecuteRestore(WindowProcess window)
        {
            if (_database.Restore())
            {
                _windowProcess.AddInfo("Выполнено успешно");
            }
            else
            {
                _windowProcess.AddError("Выполнено с ошибками");
            }
        }

        private void OnExecuteBackup(WindowProcess window)
        {
            if (_database.Backup())
            {
                _windowProcess.AddInfo("Выполнено успешно");
            }
            else
            {
                _windowProcess.AddError("Выполнено с ошибками");
            }
        }

        /// <summary>
        /// Fills in an empty subgroup path for objects on a device. For each qualifying object, it
        /// scans all objects with the same DeviceId and picks the one with the smallest
        /// non-negative Razdel; the first one found wins a tie. The path is that object's "[Number]
        /// - Name". Saves happen one object at a time, and the first failed save stops the run and
        /// reports how many were already assigned.
        /// </summary>
        public bool ExecuteCommandUpdSubgr(ref string strResult)
        {
            int cnt = 0;
            foreach (DbObjectItem item in Objects.Items)
            {
                string sub = item.Settings.GetSubLabel();
                // Qualifies only when the sub path is empty, the sub label converts to an int
                // other than -1, the object has a device, and its Razdel is non-negative. Objects
                // already holding a path are left alone, so a repeated run assigns nothing new.
                if (item.Settings.GetSubPath().Length == 0 && ExtensionString.ToIntEx(sub) != -1 && item.DeviceId > 0 && item.Razdel >= 0)
                {
                    int numberDevice = -1;
                    string subpath = "";
                    foreach (DbObjectItem findItem in Objects.Items)
                    {
                        if (findItem.DeviceId == item.DeviceId)
                        {
                            int subfind = findItem.Razdel;
                            // The object itself takes part in this search. For example, objects on
                            // device 5 with Razdel 2, 0 and 1 and Numbers 10, 11 and 12 all get
                            // "[11] - " plus the name of object 11.
                            if (subfind < numberDevice || numberDevice == (-1))
                            {
                                if (subfind >= 0)
                                {
                                    numberDevice = subfind;
                                    subpath = "";
                                    subpath = "[" + findItem.Number.ToString() + "] - ";
                                    subpath += findItem.Name;
                                }
                            }
                        }
                    }

                    if (subpath.Length > 0)
                    {
                        // Commas in the composed path are turned into spaces before it is stored.
                        subpath = subpath.Replace(",", " ");
                        Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Объект № " + item.Number.ToString() + ", Назначение имени подгруппы: " + subpath);
                        item.Settings.SetSubPath(subpath);
                        if (!item.Save())
                        {
                            strResult = "Назначение имен подгрупп прервано, ошибка сохранения в базу для объекта №" + item.Number.ToString() + ", назначено " + cnt.ToString() + " имен подгрупп";
                            return false;
                        }
                        else
                        {
                            cnt++;
                        }
                    }
                }
            }
            // cnt counts successful saves, so zero means no object qualified.
            if (cnt == 0)
            {
                strResult = "Необходимости назначения имен подгрупп не обнаружено";
            }
            else
            {
                strResult = "Назначено " + cnt.ToString() + " имен подгрупп";
            }
            return true;
        }

        /// <summary>
        /// This repairs object settings stored as key=value lines. Text that is CRLF-separated
        /// keeps the first occurrence of each key and drops repeats. Text that uses bare LF is
        /// rewritten with CRLF, and LF lines with more than one '=' are dropped. The result always
        /// ends with a trailing CRLF.
        /// </summary>
        public bool ExecuteCommandCheckObj(ref string strResult)
        {
            // Counters are per object, not per line: an object with three duplicate keys adds one
            // to counterCorrectRepeat.
            int counterCorrectRepeat = 0;
            int counterCorrectSplit = 0;
            foreach (DbObjectItem item in Objects.Items)
            {
                bool update = false;
                // A value with at least one CRLF is handled line by line. A value with no CRLF
                // falls through to the LF branch below.
                string[] splits = ExtensionString.SplitEx(item.Settings.Value, "\r\n");
                string strResult2 = "";
                if (splits.Length > 1)
                {
                    // Keys are compared as the text before the first '=' of each CRLF line. For
                    // example, "a=1\r\nb=2\r\na=3" becomes "a=1\r\nb=2\r\n". Keys of re-split LF
                    // lines are not recorded, so a later line with the same key is still kept.
                    List<string> lstSplitUsedKey = new List<string>();
                    int countRepeat = 0;
                    for (int i = 0; i < splits.Length; i++)
                    {
                        string[] split = ExtensionString.SplitEx(splits[i], "=");
                        if (split.Length >= 1)
                        {
                            // A line containing two or more '=' and a LF is taken as several
                            // LF-separated lines joined together. For example, "a=1\nb=2" splits
                            // on '=' into three parts. Such a line is re-split and the loop goes
                            // on; a line whose value holds '=' with no LF is kept as it is.
                            if (split.Length > 2 && splits[i].Contains("\n"))
                            {
                                string[] lines = ExtensionString.SplitEx(splits[i], "\n");
                                for (int j = 0; j < lines.Length; j++)
                                {
                                    split = ExtensionString.SplitEx(lines[j], "=");
                                    if (split.Length != 0)
                                    {
                                        // Pieces with more than one '=' are dropped.
                                        if (split.Length <= 2)
                                        {
                                            strResult2 = strResult2 + lines[j] + "\r\n";
                                        }
                                    }
                                }
                                counterCorrectSplit++;
                                update = true;
                            }
                            else if (lstSplitUsedKey.Contains(split[0]))
                            {
                                countRepeat++;
                            }
                            else
                            {
                                lstSplitUsedKey.Add(split[0]);
                                strResult2 = strResult2 + splits[i] + "\r\n";
                            }
                        }
                    }
                    // Repeats only mark the object for update after all its lines are read, so the
                    // rebuilt text replaces the value once.
                    if (countRepeat > 0)
                    {
                        counterCorrectRepeat++;
                        update = true;
                    }
                }
                else
                {
                    // Only text with at least two LF-separated lines is rewritten and counted as a
                    // separator error; a single line with no line break is left untouched.
                    splits = ExtensionString.SplitEx(item.Settings.Value, "\n");
                    if (splits.Length > 1)
                    {
                        for (int i = 0; i < splits.Length; i++)
                        {
                            string[] split = ExtensionString.SplitEx(splits[i], "=");
                            if (split.Length != 0)
                            {
                                if (split.Length <= 2)
                                {
                                    strResult2 = strResult2 + splits[i] + "\r\n";
                                }
                            }
                        }
                        counterCorrectSplit++;
                        update = true;
                    }
                }

                // Objects without a detected problem are not saved, and their stored text keeps
                // its original line endings.
                if (update)
                {
                    Tracer.TraceMod(DebugLevel.Info, "Database", 0, "Объект № " + item.Number.ToString() + ", Исправление: " + item.Settings.Value + " -> " + strResult2);
                    item.Settings.Value = strResult2;

                    if (!item.Save())
                    {
                        // The saves made for earlier objects remain in place when this one fails.
                        strResult = "Проверка прервана, ошибка сохранения в базу для объекта №" + item.Number.ToString() + ", обнаружено и исправлено " + counterCorrectRepeat.ToString() + " ошибок";
                        return false;
                    }
                }
            }
            if (counterCorrectRepeat == 0 && counterCorrectSplit == 0)
            {
                strResult = "Ошибок не обнаружено";
            }
            else
            {
                strResult = "Обнаружено и исправлено " + counterCorrectRepeat.ToString() + " ошибок повторений, " + counterCorrectSplit.ToString() + " ошибок разделителей";
            }
            return true;
        }

        /// <summary>
        /// Marks each of this provider's objects Equal or Different against the object with the
        /// same Number in providerToCompare. Names are compared first, then the sensor lists of
        /// both objects. Objects with no matching Number keep the Unknown state. Always returns
        /// true; the counts and a legend for the state colours go into strResult.
        /// </summary>
        public bool ExecuteCommandCompare(ref string strResult, AlmeviaDbProvider providerToCompare)
        {
            // Reset first so that states from an earlier comparison cannot survive for objects
            // that no longer have a match.
            foreach (DbObjectItem item in Objects.Items)
            {
                item.CompareState = EnumCompareState.Unknown;
            }
            int cntObjects = Objects.Items.Count;
            int cntEqual = 0;
            int cntDifferent = 0;
            foreach (DbObjectItem item in Objects.Items)
            {
                foreach (DbObjectItem itemToCompare in providerToCompare.Objects.Items)
                {
                    // Only the first object in the other provider with the same Number is used;
                    // the break below skips any later duplicates.
                    if (item.Number == itemToCompare.Number)
                    {
                        if (item.Name != itemToCompare.Name)
                        {
                            item.CompareState = EnumCompareState.Different;
                        }
                        else if (!IsSensorsListEqual(providerToCompare, itemToCompare.Id, item.Id))
                        {
                            item.CompareState = EnumCompareState.Different;
                        }
                        else
                        {
                            item.CompareState = EnumCompareState.Equal;
                        }

                        if (item.CompareState == EnumCompareState.Equal)
                        {
                            cntEqual++;
                            break;
                        }
                        else if (item.CompareState == EnumCompareState.Different)
                        {
                            cntDifferent++;
                            break;
                        }
                    }
                }
            }

            // Compared total is cntEqual plus cntDifferent, so objects with no counterpart are the
            // difference from cntObjects.
            strResult = "Результат сравнения: " + (cntEqual + cntDifferent).ToString() + " объектов из " + cntObjects.ToString() + ", из них одинаковых " + cntEqual.ToString() + ", разных " + cntDifferent.ToString() +
                        "\nНомера объектов подсвечены цветом: зеленый - одинаковый, красный - разный, темно синий - не сравнивался" +
                        "\nДвойной щелчек мышью по объекту для просмотра деталей сравнения и редактирования";
            return true;
        }

        /// <summary>
        /// Both sensor lists come sorted by Number. A count mismatch makes the result false, but
        /// every sensor is still checked so that each gets a state. A sensor is Equal when a sensor
        /// with the same Number in the other list has the same Name and Typ; a sensor with no such
        /// Number stays Unknown. For example, own sensors 1 and 2 against other sensors 1, 2 and 3
        /// return false even if both are Equal.
        /// </summary>
        private bool IsSensorsListEqual(AlmeviaDbProvider providerToCompare, int objectIdToCompare, int objectId)
        {
            bool successful = true;
            // isCopy is false, so states set below land on the shared items held in Sensors.Items,
            // where they stay visible to other code.
            List<DbSensorItem> lstSensorsToCompare = providerToCompare.Sensors.BuildListByObjectId(objectIdToCompare, false);
            List<DbSensorItem> lstSensors = Sensors.BuildListByObjectId(objectId, false);
            if (lstSensors.Count != lstSensorsToCompare.Count)
            {
                successful = false;
            }
            foreach (DbSensorItem item in lstSensors)
            {
                item.CompareState = EnumCompareState.Unknown;
            }

            foreach (DbSensorItem item in lstSensors)
            {
                foreach (DbSensorItem itemToCompare in lstSensorsToCompare)
                {
                    if (item.Number == itemToCompare.Number)
                    {
                        if (item.Name == itemToCompare.Name && item.Typ == itemToCompare.Typ)
                        {
                            item.CompareState = EnumCompareState.Equal;
                        }
                        else
                        {
                            item.CompareState = EnumCompareState.Different;
                            successful = false;
                        }
                    }
                }
            }
            return successful;
        }

        /// <summary>
        /// Runs migrations after the one whose BaseVersion equals _fromVersion, up to and including
        /// the one equal to _toVersion. For example, BaseVersions 1.4, 1.5 and 1.6 with from "1.4"
        /// and a null to give indices 1 to 2, so 1.5 and 1.6 run. The first failing script or
        /// command stops the whole run, and nothing already executed is undone here.
        /// </summary>
        private void OnExecuteMigration(WindowProcess window)
        {
            int fromIndex = SearchMigrationIndex(_fromVersion, -1);
            int toIndex = SearchMigrationIndex(_toVersion, _migrations.Count - 1);
            for (int i = fromIndex + 1; i <= toIndex; i++)
            {
                DbMigrationItem item = _migrations[i];
                _windowProcess.AddInfo("Выполнение миграции до версии " + item.BaseVersion);

                foreach (DbScriptItem scrpitItem in item.Scripts)
                {
                    _windowProcess.AddBlank("Выполнение скрипта: " + scrpitItem.Desc);
                    // These two SqlText values are markers that run the in-code repair commands
                    // instead of SQL.
                    if (scrpitItem.SqlText == "EXE_COMMAND_CHECK_OBJ")
                    {
                        string strResult = "";
                        if (ExecuteCommandCheckObj(ref strResult))
                        {
                            _windowProcess.AddBlank(strResult);
                        }
                        else
                        {
                            _windowProcess.AddError(strResult);
                            return;
                        }
                    }
                    else if (scrpitItem.SqlText == "EXE_COMMAND_UPD_SUBGR")
                    {
                        string strResult = "";
                        if (ExecuteCommandUpdSubgr(ref strResult))
                        {
                            _windowProcess.AddBlank(strResult);
                        }
                        else
                        {
                            _windowProcess.AddError(strResult);
                            return;
                        }
                    }
                    else
                    {
                        // An empty SqlText runs nothing but is still reported as done.
                        if (scrpitItem.SqlText.Length > 0 && !_database.ExecuteScript(scrpitItem.SqlText))
                        {
                            _windowProcess.AddError("Ошибка: " + _database.LastError);
                            return;
                        }
                        _windowProcess.AddBlank("Выполнено");
                    }
                }
            }
        }

        /// <summary>
        /// After a successful create, migration runs with the _fromVersion that CreateDatabase set
        /// to null, so every migration up to _toVersion is applied to the new database.
        /// </summary>
        private void OnExecuteCreate(WindowProcess window)
        {
            _windowProcess.AddInfo("Создание базы данных");
            if (_database.CreateDatabase(_database.BaseName, ""))
            {
                _windowProcess.AddBlank("Выполнено");
                OnExecuteMigration(window);
            }
            else
            {
                _windowProcess.AddError(_database.LastError);
            }
        }

        /// <summary>
        /// Builds a DbMigrationItem per non-comment element under the root, with one DbScriptItem
        /// per non-comment child.
        /// </summary>
        private void LoadMigrations()
        {
            _migrations = new List<DbMigrationItem>();
            XmlDocument doc = ResourcesWpf.LoadXml(MIGRATIONS_FILE);
            // Takes the second top-level node as the root, which is the document element when the
            // file begins with an XML declaration.
            XmlNode root = doc.ChildNodes[1];
            foreach (XmlNode node in root)
            {
                if (node.NodeType != XmlNodeType.Comment)
                {
                    DbMigrationItem item = new DbMigrationItem();
                    // The index, baseVersion, serverVersion and stamp attributes must all be
                    // present; reading Value from a missing attribute throws a
                    // NullReferenceException.
                    item.Index = ExtensionString.ToIntEx(node.Attributes["index"].Value);
                    item.BaseVersion = node.Attributes["baseVersion"].Value;
                    item.ServerVersion = node.Attributes["serverVersion"].Value;
                    item.Stamp = ExtensionString.ToDateTimeEx(node.Attributes["stamp"].Value, TimeStampFormat.YYYYMMDD);

                    foreach (XmlNode script in node.ChildNodes)
                    {
                        if (script.NodeType != XmlNodeType.Comment)
                        {
                            DbScriptItem scriptItem = new DbScriptItem();
                            // Each script element needs Desc and SqlText child elements; the
                            // XmlNode indexer gives the first child element with that name.
                            scriptItem.Desc = script["Desc"].InnerText;
                            scriptItem.SqlText = script["SqlText"].InnerText;

                            item.Scripts.Add(scriptItem);
                        }
                    }

                    _migrations.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the position of the first migration whose BaseVersion matches exactly. When the
        /// version fails ExtensionString.IsValid or matches nothing, defaultValue is returned
        /// instead.
        /// </summary>
        private int SearchMigrationIndex(string version, int defaultValue)
        {
            if (ExtensionString.IsValid(version))
            {
                for (int i = 0; i < _migrations.Count; i++)
                {
                    if (_migrations[i].BaseVersion == version)
                    {
                        return i;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Bounds go into fields before ShowModal because OnExecuteMigration reads them from there.
        /// Version info is refreshed once ShowModal returns.
        /// </summary>
        public void ExecuteMigrations(string fromVersion, string toVersion)
        {
            _fromVersion = fromVersion;
            _toVersion = toVersion;
            _windowProcess = new WindowProcess();
            _windowProcess.ShowModal(OnExecuteMigration);
            UpdateDatabaseInfo();
       }

        public void CreateDatabase(string toVersion)
        {
            _fromVersion = null;
            _toVersion = toVersion;
            _windowProcess = new WindowProcess();
            _windowProcess.ShowModal(OnExecuteCreate);
            UpdateDatabaseInfo();
        }

        /// <summary>
        /// On failure, an error box is shown and the version and size are left as they were.
        /// </summary>
        public void DeleteDatabase()
        {
            if (!_database.DeleteDatabase(_database.BaseName))
            {
                WindowMessageBox.ShowError("Ошибка удаления базы\r\n" + _database.LastError);
                return;
            }
            UpdateDatabaseInfo();
            WindowMessageBox.ShowInformation("База удалена");
        }

        /// <summary>
        /// A new WindowProcess is created for each operation, so OnCallbackDatabase and the result
        /// messages go to this window.
        /// </summary>
        public void BackupDatabase()
        {
            _windowProcess = new WindowProcess();
            _windowProcess.ShowModal(OnExecuteBackup);
        }

        public void RestoreDatabase()
        {
            _windowProcess = new WindowProcess();
            _windowProcess.ShowModal(OnExecuteRestore);
        }
    }
}
