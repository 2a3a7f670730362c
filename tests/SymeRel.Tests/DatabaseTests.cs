/*
 * Builds and removes a test configuration in a freshly created PostgreSQL database through
 * AlmeviaDbProvider. It also checks device type mapping, SQL text from PostgreSqlBuilder, and
 * schema version detection. Each database test calls TestDb.Create with its own base name, so it
 * starts from an empty migrated schema. Test rows are told apart by numbers from TEST_SERIAL
 * upward, and the load checks run only after every table has been reloaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SharpLib;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// Вкладка "Объекты": тестовая конфигурация в базе сервера через AlmeviaDbProvider.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Lowest serial and object number used for test data. TestObjects selects the objects
        /// numbered at or above it.
        /// </summary>
        private const int TEST_SERIAL = 19800000;

        private static List<DbObjectItem> TestObjects(AlmeviaDbProvider db)
        {
            return db.Objects.Items.Where(x => x.Number >= TEST_SERIAL).ToList();
        }

        /// <summary>
        /// Шаги ObjectsControl.ButtonCreateClick и ButtonClearClick без окна: 4 объекта по 2 в
        /// группе, 2 раздела на прибор. Планы не создаются: их точки - тип WPF.
        /// </summary>
        [Fact]
        public void CreateLoadAndDeleteTestConfiguration()
        {
            AlmeviaDbProvider db = TestDb.Create("mgs_test");
            Assert.Equal("2.0", db.MgsVersion);

            // Two devices, with serials 19800000 and 19800001. The second one is looked up later
            // by TEST_SERIAL + 1.
            Assert.True(db.Devices.InsertRange(MirevelDeviceTyp.Mirag_M8_03, TEST_SERIAL, 2));
            // Groups are numbered from TEST_SERIAL. Each group is found by its number and then
            // receives two objects.
            Assert.True(db.Groups.InsertRange(TEST_SERIAL, 2, 1));
            for (int groupIndex = 0; groupIndex < 2; groupIndex++)
            {
                DbGroupItem group = db.Groups.SearchByNumber(TEST_SERIAL + groupIndex);
                // Group 0 gets objects 19800000 and 19800001, and group 1 gets 19800002 and
                // 19800003.
                Assert.True(db.Objects.InsertRange(group.Id, TEST_SERIAL + groupIndex * 2, 2));
            }
            for (int number = 0; number < 4; number++)
            {
                DbObjectItem item = db.Objects.Items.First(x => x.Number == TEST_SERIAL + number);
                // number / 2 binds objects 0 and 1 to the first device and objects 2 and 3 to the
                // second. number % 2 alternates section 0 and 1. Object 3 therefore ends up on
                // device 19800001, section 1, as checked below.
                item.DeviceId = db.Devices.Items.First(x => x.Serial == TEST_SERIAL + number / 2).Id;
                item.Razdel = number % 2;
                // Default settings. The online timer read from them later is 60.
                item.Settings.Value = ObjectsControl.OBJECT_SETTINGS_DEFAULT;
                Assert.True(db.Objects.Update(item));
            }
            // Объект, созданный Insert, сохраняется сам; значение с '=' и ключ последней строки без перевода строки
            DbObjectItem first = db.Objects.Items.First(x => x.Number == TEST_SERIAL);
            first.Settings.Value = "A=1\r\nInit=AT=1\r\nSubLabel=1\r\nSubPath=";
            Assert.True(first.Save());
            foreach (DbObjectItem item in TestObjects(db))
            {
                // Eight sensors per object, 32 in all. The last one inserted is renamed and saved
                // on its own, which gives 4 renamed sensors.
                Assert.True(db.Sensors.InsertRange(item.Id, DbSensorItemTyp.GuardArea_1, 1, 8));
                db.Sensors.Items.Last().Name = "Шлейф изменен";
                Assert.True(db.Sensors.Items.Last().Save());
                for (int serial = 0; serial < 4; serial++)
                {
                    // Four staff entries per object, 16 in all.
                    Assert.NotNull(db.Staffs.Insert(item.Id, serial, "Персонал " + serial, "Phone1=+71111111111"));
                }
            }

            // Every table is reloaded before the checks, so they run on data read back from the
            // database.
            db.Devices.Load();
            db.Objects.Load();
            db.Groups.Load();
            db.Sensors.Load();
            db.Staffs.Load();
            db.Plans.Load();

            DbDeviceItem device = db.Devices.Items.Single(x => x.Serial == TEST_SERIAL + 1);
            Assert.Equal(MirevelDeviceTyp.Mirag_M8_03, device.GetDeviceTyp());
            // The device name is expected to end with its serial.
            Assert.Equal("Имя 19800001", device.Name);
            DbObjectItem bound = db.Objects.Items.Single(x => x.Number == TEST_SERIAL + 3);
            Assert.Equal(device.Id, bound.DeviceId);
            Assert.Equal(1, bound.Razdel);
            Assert.Equal(60, bound.Settings.GetTimerOnline());
            // After saving, every settings line except the last ends with a carriage return, so
            // the lines are stored CRLF-separated.
            Assert.All(bound.Settings.Value.Split('\n').SkipLast(1), line => Assert.EndsWith("\r", line));
            Assert.Equal(db.Groups.SearchByNumber(TEST_SERIAL + 1).Id, bound.GroupId);
            Assert.Equal(32, db.Sensors.Items.Count);
            Assert.Equal(4, db.Sensors.Items.Count(x => x.Name == "Шлейф изменен"));
            Assert.Equal(16, db.Staffs.Items.Count);
            Assert.Equal(4, db.ObjectsCount);

            // Обслуживание: проверка параметров объектов, затем имена подгрупп
            string result = "";
            // result receives the command's text and serves as the assertion message if the
            // command fails.
            Assert.True(db.ExecuteCommandCheckObj(ref result), result);
            Assert.True(db.ExecuteCommandUpdSubgr(ref result), result);
            db.Objects.Load();
            // Only the empty SubPath receives a value. The other lines stay as written, including
            // the one whose value contains '='.
            Assert.Equal("A=1\r\nInit=AT=1\r\nSubLabel=1\r\nSubPath=[19800000] - Имя 19800000",
                db.Objects.Items.Single(x => x.Number == TEST_SERIAL).Settings.Value);

            // Порядок ObjectsControl.ButtonClearClick
            Assert.True(db.Devices.DeleteRange(TEST_SERIAL, -1));
            // ToList takes a snapshot of the matching staff before deleting, so Items is not being
            // enumerated while Delete runs. The sensor loop below works the same way.
            foreach (DbStaffItem staff in db.Staffs.Items.Where(s => TestObjects(db).Any(o => o.Id == s.ObjectId)).ToList())
            {
                Assert.True(db.Staffs.Delete(staff));
            }
            foreach (DbSensorItem sensor in db.Sensors.Items.Where(s => TestObjects(db).Any(o => o.Id == s.ObjectId)).ToList())
            {
                Assert.True(db.Sensors.Delete(sensor));
            }
            Assert.True(db.Objects.DeleteRange(TEST_SERIAL, -1));
            Assert.True(db.Groups.DeleteRange(TEST_SERIAL, -1));

            db.Devices.Load();
            db.Objects.Load();
            db.Groups.Load();
            db.Sensors.Load();
            db.Staffs.Load();
            // A database created for this test alone must end with every table empty.
            Assert.Empty(db.Devices.Items);
            Assert.Empty(db.Objects.Items);
            Assert.Empty(db.Groups.Items);
            Assert.Empty(db.Sensors.Items);
            Assert.Empty(db.Staffs.Items);
        }

        [Fact]
        public void DeviceTypeMapsLegacyAndCurrentCodes()
        {
            // The device table's columns are declared so that a DbDeviceItem can be built from a
            // bare row in which only type is set.
            DataTable table = new DataTable();
            foreach (string column in new[] { "device_id", "device_number", "type", "state", "flags" })
            {
                table.Columns.Add(column, typeof(int));
            }
            foreach (string column in new[] { "name", "description", "password", "settings", "device_info", "signal_info" })
            {
                table.Columns.Add(column, typeof(string));
            }
            table.Columns.Add("capture_time", typeof(DateTime));
            table.Columns.Add("device_data", typeof(byte[]));

            Func<int, MirevelDeviceTyp> map = code =>
            {
                DataRow row = table.NewRow();
                row["type"] = code;
                return new DbDeviceItem(row).GetDeviceTyp();
            };

            // Codes 2 and 10 map to M8_01 and KTS_01, 0 and 500 both map to C4_01, and 1005 maps
            // to M4_02. In the other direction, building from M8_03 stores 1009.
            Assert.Equal(MirevelDeviceTyp.Mirag_M8_01, map(2));
            Assert.Equal(MirevelDeviceTyp.Mirag_KTS_01, map(10));
            Assert.Equal(MirevelDeviceTyp.Mirag_C4_01, map(0));
            Assert.Equal(MirevelDeviceTyp.Mirag_C4_01, map(500));
            Assert.Equal(MirevelDeviceTyp.Mirag_M4_02, map(1005));
            Assert.Equal(1009, new DbDeviceItem(MirevelDeviceTyp.Mirag_M8_03, 1, "", "").Typ);
        }

        [Fact]
        public void SqlBuilderQuotesTextByteaAndDates()
        {
            AlmeviaDbProvider db = TestDb.Create("mgs_test_sql");
            byte[] data = { 0, 1, 39, 92, 65, 255 };
            DateTime time = new DateTime(2026, 12, 14, 6, 30, 15);

            // A name with a quote, a backslash, a semicolon and a comment marker, a byte array and
            // a timestamp must all come back unchanged after insert and load.
            PostgreSqlBuilder insert = new PostgreSqlBuilder(DbDeviceItem.TABLE_NAME);
            insert.Add("device_number", 7);
            insert.Add("name", @"Прибор 'A'\1; DROP TABLE device; --");
            insert.Add("capture_time", time);
            insert.Add("device_data", data);
            // GetInsertText takes the primary key name. The value ExecuteScalar returns is then
            // used as device_id in the update's WHERE below.
            object id = db.Database.ExecuteScalar(insert.GetInsertText(DbDeviceItem.PRIMARY_KEY));
            Assert.NotNull(id);

            db.Devices.Load();
            DbDeviceItem device = db.Devices.Items.Single();
            Assert.Equal(@"Прибор 'A'\1; DROP TABLE device; --", device.Name);
            Assert.Equal(data, device.Data);
            Assert.Equal(time, device.CaptureTime);

            PostgreSqlBuilder update = new PostgreSqlBuilder(DbDeviceItem.TABLE_NAME);
            update.Add("description", "O'Brien");
            update.AddWhere("device_id", (int)id);
            update.AddWhere("device_number", 7);
            // Two WHERE conditions on the new row must update exactly one row, with a value that
            // contains a single quote.
            Assert.Equal(1, db.Database.ExecuteNonQuery(update.GetUpdateText()));
        }

        /// <summary>
        /// Версия из databaseinfo снижается при нехватке объектов своей версии; без databaseinfo
        /// версия определяется по признакам схемы.
        /// </summary>
        [Fact]
        public void VersionDetectionLowersClaimedVersion()
        {
            AlmeviaDbProvider db = TestDb.Create("mgs_test_version");
            Assert.Equal("2.0", db.MgsVersion);

            // Runs a script, recomputes the version and returns it. The steps below build on each
            // other, because every change stays in the database.
            Func<string, string> versionAfter = sql =>
            {
                Assert.True(db.Database.ExecuteScript(sql), db.Database.LastError);
                db.UpdateDatabaseInfo();
                return db.MgsVersion;
            };

            // Each drop removes a feature of a newer schema and lowers the version: 2.0 becomes
            // 1.12, then 1.10, then 1.9. With databaseinfo and shift gone the version stays 1.9,
            // found from schema features alone. Removing the group and object extension columns
            // gives 1.4, and with no object table no version is found.
            Assert.Equal("1.12", versionAfter("ALTER TABLE object DROP COLUMN gbr"));
            Assert.Equal("1.10", versionAfter("ALTER TABLE sensor DROP COLUMN sensor_guid"));
            Assert.Equal("1.9", versionAfter("ALTER TABLE event DROP COLUMN device_addr"));
            Assert.Equal("1.9", versionAfter("DROP TABLE databaseinfo; DROP TABLE shift"));
            Assert.Equal("1.4", versionAfter("ALTER TABLE objectgroup DROP COLUMN group_ext_number, DROP COLUMN autoprocess; ALTER TABLE object DROP COLUMN object_ext_number"));
            Assert.Null(versionAfter("DROP TABLE object"));
        }
    }
}
