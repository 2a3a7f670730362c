/*
 * Drives a test-bench panel that fills the database with a generated test configuration, removes
 * it, and starts or stops automatic test clients. Init must run before any button handler, because
 * every database step goes through the _dbProvider it stores. Create inserts devices, groups,
 * objects, sensors, staff and plans in that order, each keyed from TestSerial. Clear removes them
 * again, and the dependent rows are found through the object list. Load, create, clear and
 * StartAutoTest all finish by setting PART_benchControl._isAutoTestMode and calling its
 * UpdateList. DeviceItemSorter hands list-view sorting to DbDeviceItem.CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using SharpLib;

namespace SymeRel
{
    /// <summary>Панель управления стендом.</summary>
    public partial class ObjectsControl: UserControl
    {
        /// <summary>Количество персонала в объекте по умолчанию.</summary>
        const int STAFF_COUNT_DEFAULT = 4;
        /// <summary>Настройки объекта, привязанного к оборудованию; строки оканчиваются CRLF, как у сервера.</summary>
        public const string OBJECT_SETTINGS_DEFAULT =
            "CheckSuppression=1\r\nUseChannel.0=1\r\nUseChannel.1=0\r\nUseChannel.2=0\r\n" +
            "Timer.0=0\r\nTimer.1=60\r\nTimer.2=30\r\nTimer.3=\r\nTimer.4=0\r\nTimer.5=120\r\n" +
            "Timer.6=0\r\nTimer.7=0\r\nTimer.8=120\r\nTimer.9=300\r\n";
        /// <summary>Номер теста как генератор уникальных значений для оборудования, объектов, линий и т.д.</summary>
        int TestSerial
        {
            // The getter reads Program.Config on every access and caches nothing, so every insert,
            // delete and lookup uses whatever number the configuration holds at that moment.
            get
            {
                return Program.Config.TestSerial;
            }
        }
        /// <summary>Драйвер базы данных.</summary>
        AlmeviaDbProvider _dbProvider;
        /// <summary>Конструктор.</summary>
        public ObjectsControl()
        {
            // InitializeComponent creates the PART_ controls from the XAML, so it must run before
            // the sorter is assigned to PART_listViewDevices.
            InitializeComponent();
            // Добавим функции сортировки в списки оборудований, для группировки по названию
            PART_listViewDevices.Sorter = new DeviceItemSorter();
        }
        /// <summary>Инициализация компонентов
        /// <param name="dataProvider">Драйвер протокола.</param>
        /// <param name="dbProvider">Драйвер базы данных.</param>
        /// </summary>
        public void Init(IDataProvider dataProvider, AlmeviaDbProvider dbProvider)
        {
            // Every button handler depends on this field, so a click that comes before Init has no
            // provider to use.
            _dbProvider = dbProvider;
            // TestSerial is an int passed by value, so the bench control receives the number as it
            // stands now and does not see later configuration changes.
            PART_benchControl.Init(dataProvider, dbProvider, TestSerial, PART_eventSeqControl, PART_clientSeqControl);
        }
        #region //=========================================================== Проверка сервера

        /// <summary>Есть ли сервер в памяти данного процесса.</summary>
        bool IsServerRun()
        {
            // The result is the negation of the answer to the continue prompt, so a confirming
            // answer returns false and lets the caller go on. Any other answer returns true and
            // the calling handler returns without touching the database.
            return !WindowMessageBox.ShowQuestion("Операции с базой должны выполняться при выключенном сервере. Продолжить?");
        }
        #endregion //========================================================= Проверка сервера

        #region PART_Panel

        /// <summary>Панель: Подгрузить по клику на кнопку устройства, объекты и группы из базы.</summary>
        void ButtonLoadClick(object sender, RoutedEventArgs e)
        {
            // The wait window opens with an empty caption, and the text is then replaced before
            // each collection loads, so the user sees which stage is running.
            WindowWait.Show("");
            WindowWait.Text = "Загрузка устройств";
            _dbProvider.Devices.Load();
            WindowWait.Text = "Загрузка объектов";
            _dbProvider.Objects.Load();
            WindowWait.Text = "Загрузка групп";
            _dbProvider.Groups.Load();
            WindowWait.Text = "Загрузка шлейфов";
            _dbProvider.Sensors.Load();
            WindowWait.Text = "Загрузка персонала";
            _dbProvider.Staffs.Load();
            WindowWait.Text = "Загрузка планов";
            _dbProvider.Plans.Load();
            // Подключить коллекции к спискам
            PART_listViewDevices.ItemsSource = _dbProvider.Devices.Items;
            // Only devices, objects and groups are bound to lists. Sensors, staff and plans are
            // loaded so that their Items can be used later by the insert and delete joins.
            PART_listViewObjects.ItemsSource = _dbProvider.Objects.Items;
            PART_listViewGroups.ItemsSource = _dbProvider.Groups.Items;
            // Обновить
            PART_benchControl._isAutoTestMode = false;
            PART_benchControl.UpdateList();
            //
            WindowWait.Hide();
        }

        /// <summary>Панель: Создать тестовую конфигурацию по клику на кнопку.</summary>
        void ButtonCreateClick(object sender, RoutedEventArgs e)
        {
            // The handler aborts unless the user confirmed the prompt in IsServerRun.
            if (IsServerRun())
            {
                return;
            }
            //
            WindowCreateTest window = new WindowCreateTest();
            // ShowDialog returns a nullable bool, and comparing with true treats both false and
            // null as a cancelled dialog.
            if(window.ShowDialog() == true)
            {
                WindowWait.Show("Создание тестового стенда");
                int groupCount = window.GroupCount;
                int objectCount = window.ObjectCount;
                int objectByGroupCount = window.ObjectByGroupCount;
                int razdelCount = window.RazdelCount;
                int deviceCount = window.DeviceCount;
                bool isCreatePlan = window.IsCreatePlan;
                MirevelDeviceTyp deviceTyp = window.DeviceTyp;
                // The order matters. InsertObjects looks groups up by number and devices by
                // serial, so both must exist first. Sensors, staff and plans are attached to
                // objects numbered from TestSerial, so objects must already be inserted.
                InsertDevices(deviceTyp, deviceCount);
                InsertGroups(groupCount);
                InsertObjects(groupCount, objectCount, objectByGroupCount, razdelCount);
                InsertSensors();
                InsertStaffs();
                InsertPlans(isCreatePlan);
                WindowWait.Text = "Обновление данных";
                PART_benchControl._isAutoTestMode = false;
                PART_benchControl.UpdateList();
                WindowWait.Hide();
            }
        }

        /// <summary>Панель: Удалить тестовую конфигурацию по клику на кнопку.</summary>
        void ButtonClearClick(object sender, RoutedEventArgs e)
        {
            if (IsServerRun())
            {
                return;
            }
            if(WindowMessageBox.ShowQuestion("Удалить тестовый набор"))
            {
                WindowWait.Show("Удаление тестового стенда");
                // Plans, staff and sensors are found by joining on objects with Number >=
                // TestSerial, so they must be removed while those objects still exist.
                // DeleteObjects and DeleteGroups come after them.
                DeleteDevices();
                DeletePlans();
                DeleteStaffs();
                DeleteSensors();
                DeleteObjects();
                DeleteGroups();
                PART_benchControl._isAutoTestMode = false;
                PART_benchControl.UpdateList();
                WindowWait.Hide();
            }
        }

        #region Дополнительные функции тестовой конфигурации
        #region Вставка в БД

        /// <summary>Вставка набора оборудований.</summary>
        void InsertDevices(MirevelDeviceTyp typ, int deviceCount)
        {
            WindowWait.Text = "Добавление устройств";
            // Devices are created with serials starting at TestSerial. The linking step in
            // InsertObjects relies on this, because it searches for serial TestSerial,
            // TestSerial+1 and so on.
            _dbProvider.Devices.InsertRange(typ, TestSerial, deviceCount);
        }
        /// <summary>Вставка набора групп.</summary>
        void InsertGroups(int groupCount)
        {
            WindowWait.Text = "Добавление групп";
            // Groups are numbered from TestSerial, and InsertObjects finds them by that number.
            _dbProvider.Groups.InsertRange(TestSerial, groupCount, 1);
        }
        /// <summary>Вставка набора объектов.</summary>
        void InsertObjects(int groupCount, int objectCount, int objectByGroupCount, int razdelCount)
        {
            WindowWait.Text = "Добавление объектов";
            // Добавим объекты
            for (int objectNumber = TestSerial, groupIndex = 0; groupIndex < groupCount && objectNumber - TestSerial < objectCount; groupIndex++)
            {
                int groupNumber = TestSerial + groupIndex;
                // Найдем группу
                DbGroupItem group = _dbProvider.Groups.SearchByNumber(groupNumber);
                // A missing group number stops all further object insertion, so later groups
                // receive no objects.
                if (group == null)
                {
                    break;
                }
                // Each group gets objectByGroupCount objects, or whatever remains if that is
                // fewer. With TestSerial=1000, objectCount=10 and objectByGroupCount=4, groups
                // receive 4, 4 and 2 objects (1000-1003, 1004-1007, 1008-1009), and then the loop
                // ends.
                int numObjInGroupReal = objectCount - objectNumber + TestSerial >= objectByGroupCount ? objectByGroupCount : objectCount - objectNumber + TestSerial;
                // Object numbers run on from TestSerial without gaps across groups.
                _dbProvider.Objects.InsertRange(group.Id, objectNumber, numObjInGroupReal);
                objectNumber += numObjInGroupReal;
            }
            // Имитация связывания объектов с разделами
            WindowWait.Text = "Связывание объектов с разделами";
            bool isExit = true;
            // Each device in serial order takes razdelCount consecutive objects, with Razdel
            // values 0 through razdelCount-1. With razdelCount=2, objects 1000-1004 and devices
            // 1000-1002, device 1000 gets objects 1000 and 1001, device 1001 gets 1002 and 1003,
            // and device 1002 gets 1004 as Razdel 0. The lookup for 1005 then fails and linking
            // stops.
            int deviceSerial = TestSerial;
            int objectNumber2 = TestSerial;
            while (isExit)
            {
                DbDeviceItem device = _dbProvider.Devices.Items.FirstOrDefault(item => item.Serial == deviceSerial);
                if(device == null)
                {
                    // Running out of devices ends linking, and any remaining objects keep no
                    // device.
                    break;
                }
                for (int razdelIndex = 0; razdelIndex < razdelCount; razdelIndex++)
                {
                    DbObjectItem object2 = _dbProvider.Objects.Items.FirstOrDefault(item => item.Number == objectNumber2);
                    if(object2 == null)
                    {
                        isExit = false;
                        break;
                    }
                    object2.DeviceId = device.Id;
                    object2.Razdel = razdelIndex;
                    object2.Settings.Value = OBJECT_SETTINGS_DEFAULT;
                    // A failed update ends the whole linking pass. Objects updated before it keep
                    // their new device, Razdel and settings.
                    if (!_dbProvider.Objects.Update(object2))
                    {
                        isExit = false;
                        break;
                    }
                    objectNumber2++;
                }
                deviceSerial++;
            }
        }
        /// <summary>Вставка связи объектов и линий.</summary>
        void InsertSensors()
        {
            WindowWait.Text = "Добавление шлейфов";
            // Where is lazy, so the filter runs twice: once in ToList for the progress maximum and
            // again in the foreach.
            IEnumerable<DbObjectItem> saveObjects = _dbProvider.Objects.Items.Where(x => x.Number >= TestSerial);
            int countNeed = saveObjects.ToList().Count;
            int countDone = 0;
            WindowWait.Max = countNeed;
            foreach (var object2 in saveObjects)
            {
                // Индикация
                WindowWait.Curr = ++countDone;
                //
                _dbProvider.Sensors.InsertRange(object2.Id, DbSensorItemTyp.GuardArea_1, 1, 8);
            }
            WindowWait.Percent = -1;
        }
        /// <summary>Вставка набора персонала.</summary>
        void InsertStaffs()
        {
            WindowWait.Text = "Добавление персонала";
            IEnumerable<DbObjectItem> saveObjects = _dbProvider.Objects.Items.Where(x => x.Number >= TestSerial);
            int countNeed = saveObjects.ToList().Count;
            int countDone = 0;
            // The progress maximum counts staff records, not objects. For example, 5 objects × 4 =
            // 20 steps.
            WindowWait.Max = countNeed * STAFF_COUNT_DEFAULT;
            //
            foreach (var object2 in saveObjects)
            {
                // Staff serials restart at 0 for every object, so each test object gets staff 0 to
                // STAFF_COUNT_DEFAULT-1, and the object number inside the name tells them apart.
                for (int serial = 0; serial < STAFF_COUNT_DEFAULT; serial++)
                {
                    string name = string.Format("Персонал {0} ({1})", serial, object2.Number);
                    // The properties text uses CRLF-separated key=value lines, in the same layout
                    // as OBJECT_SETTINGS_DEFAULT.
                    string properties = string.Format("Phone1=+71111111111\r\nPhone2=+72222222222\r\nAddress=Адрес проживания персонала {0}", serial);
                    // Индикация
                    WindowWait.Curr = ++countDone;
                    //
                    _dbProvider.Staffs.Insert(object2.Id, serial, name, properties);
                }
            }
            WindowWait.Percent = -1;
        }
        /// <summary>Вставка набора планов.</summary>
        void InsertPlans(bool isCreatePlan)
        {
            // When plan creation was not chosen in the dialog, nothing is inserted and no progress
            // is shown.
            if(!isCreatePlan)
            {
                return;
            }
            WindowWait.Text = "Добавление планов";
            IEnumerable<DbObjectItem> saveObjects = _dbProvider.Objects.Items.Where(x => x.Number >= TestSerial);
            string map = "010000000000000001000000FFFFFFFFFFFFFFFF000000000C030000A60000000000000000000000,020000000000000002000000FFFFFFFFFFFFFFFF0000000044000000240100000000000000000000,030000000000000003000000FFFFFFFFFFFFFFFF0000000002030000440100000000000000000000,040000000000000004000000FFFFFFFFFFFFFFFF000000003E040000200100000000000000000000,050000000000000005000000FFFFFFFFFFFFFFFF00000000FC000000640100000000000000000000,060000000000000005000000FFFFFFFFFFFFFFFF000000002C030000000200000000000000000000,070000000000000005000000FFFFFFFFFFFFFFFF00000000D0020000020200000000000000000000,080000000000000006000000FFFFFFFFFFFFFFFF00000000E6030000920100000000000000000000,090000000000000007000000FFFFFFFFFFFFFFFF00000000A8000000F40100000000000000000000,0A0000000000000007000000FFFFFFFFFFFFFFFF000000002A020000F40000000000000000000000,0B0000000000000007000000FFFFFFFFFFFFFFFF00000000BE030000F40000000000000000000000,0C0000000000000008000000FFFFFFFFFFFFFFFF000000001A020000BE0100000000000000000000,0D0000000000000008000000FFFFFFFFFFFFFFFF00000000EA030000F60100000000000000000000";
            // The image is read once from a relative path before the loop, and the same byte array
            // and map string go into every plan.
            ImageBase imageBase = new ImageBase(@"Source\Assets\plan.jpg", true);
            byte[] image = imageBase.Data;
            int countNeed = saveObjects.ToList().Count;
            int countDone = 0;
            WindowWait.Max = countNeed;
            foreach (var object2 in saveObjects)
            {
                // Индикация
                WindowWait.Curr = ++countDone;
                // Each object gets exactly one plan, and its name carries the object number.
                string name = string.Format("План 1 ({0})", object2.Number);
                //
                _dbProvider.Plans.Insert(object2.Id, name, map, image);
            }
            WindowWait.Percent = -1;
        }
        #endregion //------------------------------------------------------------

        #region Удаление из БД

        /// <summary>Удаление набора устройств.</summary>
        void DeleteDevices()
        {
            WindowWait.Text = "Удаление устройств";
            // Removal uses the same TestSerial starting point that InsertDevices used.
            _dbProvider.Devices.DeleteRange(TestSerial, -1);
        }
        /// <summary>Удаление набора персонала.</summary>
        void DeleteStaffs()
        {
            WindowWait.Text = "Удаление персонала";
            var objectsRoot = _dbProvider.Objects.Items;
            var staffsRoot = _dbProvider.Staffs.Items;
            // The join finds staff through the test objects, so staff of objects numbered below
            // TestSerial are left alone.
            var join = from obj in objectsRoot.Where(obj => obj.Number >= TestSerial)
                       join staff in staffsRoot on obj.Id equals staff.ObjectId
                       select new { staffItem = staff };
            // The join is enumerated once here to count rows and again in the foreach that deletes
            // them.
            int countNeed = join.ToList().Count;
            int countDone = 0;
            WindowWait.Max = countNeed;
            foreach (var item in join)
            {
                // Индикация
                WindowWait.Curr = ++countDone;
                //
                _dbProvider.Staffs.Delete(item.staffItem);
            }
            WindowWait.Percent = -1;
        }
        /// <summary>Удаление набора планов.</summary>
        void DeletePlans()
        {
            WindowWait.Text = "Удаление планов";
            var objectsRoot = _dbProvider.Objects.Items;
            var plansRoot = _dbProvider.Plans.Items;
            // Only plans whose ObjectId matches a test object are selected, which is why this step
            // must run before DeleteObjects.
            var join = from obj in objectsRoot.Where(obj => obj.Number >= TestSerial)
                       join plan in plansRoot on obj.Id equals plan.ObjectId
                       select new { planItem = plan };
            int countNeed = join.ToList().Count;
            int countDone = 0;
            WindowWait.Max = countNeed;
            foreach (var item in join)
            {
                // Индикация
                WindowWait.Curr = ++countDone;
                //
                _dbProvider.Plans.Delete(item.planItem);
            }
            WindowWait.Percent = -1;
        }
        /// <summary>Удаление набора связи объектов и линий.</summary>
        void DeleteSensors()
        {
            WindowWait.Text = "Удаление шлейфов";
            var objectsRoot = _dbProvider.Objects.Items;
            var sensorsRoot = _dbProvider.Sensors.Items;
            // Sensors are matched to test objects through ObjectId in the same way as staff and
            // plans.
            var join = from obj in objectsRoot.Where(obj => obj.Number >= TestSerial)
                       join sensor in sensorsRoot on obj.Id equals sensor.ObjectId
                       select new { sensorItem = sensor };
            int countNeed = join.ToList().Count;
            int countDone = 0;
            WindowWait.Max = countNeed;
            foreach (var item in join)
            {
                // Индикация
                WindowWait.Curr = ++countDone;
                //
                _dbProvider.Sensors.Delete(item.sensorItem);
            }
            WindowWait.Percent = -1;
        }
        /// <summary>Удаление набора объектов.</summary>
        void DeleteObjects()
        {
            WindowWait.Text = "Удаление объектов";
            // Objects are removed from TestSerial onward, after their dependent plans, staff and
            // sensors are gone.
            _dbProvider.Objects.DeleteRange(TestSerial, -1);
        }
        /// <summary>Удаление набора групп.</summary>
        void DeleteGroups()
        {
            WindowWait.Text = "Удаление групп";
            // Groups go last, after the objects that were inserted into them.
            _dbProvider.Groups.DeleteRange(TestSerial, -1);
        }
        #endregion //------------------------------------------------------------
        #endregion //------------------------------------------------------------
        #endregion //------------------------------------------------------------

        #region Автоматические тесты

        /// <summary>Запуск сценария автоматического тестирования.</summary>
        public void StartAutoTest()
        {
            // This message only informs the user and does not stop the test from starting.
            WindowMessageBox.ShowInformation("Убедитесь что в настройках сервера: Автосоздание устройств и объектов - Нет");
            foreach (var item in PART_clientSeqControl._modelsAutoTest)
            {
                // If any existing model still reports a running thread, the start is refused and
                // nothing is changed.
                if (item.IsThr())
                {
                    WindowMessageBox.ShowError("Автоматическое тестирование уже запущено");
                    return;
                }
            }
            #region Создание и запуск клиентов
            // The time taken by UpdateList in auto-test mode is measured and logged using the
            // constant TimeSpan format.
            DateTime dtOLD = DateTime.Now;
            PART_benchControl._isAutoTestMode = true;
            PART_benchControl.UpdateList();
            TimeSpan diff1 = (DateTime.Now - dtOLD);
            PART_clientSeqControl._fenlevelService.FenlevelTraceDebug("Создание и запуск эмуляторов контроллеров ЗАВЕРШЕНО, прошло " + diff1.ToString("c"));
            // Определим начальные пункты для нового списка
            uint groupStart = Program.Config.StartNumberOfGroups;
            uint deviceStart = Program.Config.StartNumberOfDevices;
            int objectStart = (int)Program.Config.StartNumberOfObjects;
            // This is the number of objects per group for each user, and the cast truncates it.
            // For example, 10 devices × 4 partitions / 3 groups gives 13.
            int objectCount = (int)(Program.Config.AmountOfDevices * Program.Config.AmountOfPartitions / Program.Config.AmountOfGroups);
            // Запустим новые потоки
            for (int serial = 0; serial < Program.Config.AmountOfUsers; serial++)
            {
                ClientSeqModel model;
                bool isCreate = false;
                // Models are reused by index, and new ones are created only when this run needs
                // more users than the list holds. Extra models left from an earlier larger run are
                // not started.
                if (serial >= PART_clientSeqControl._modelsAutoTest.Count)
                {
                    model = new ClientSeqModel();
                    isCreate = true;
                }
                else
                {
                    model = PART_clientSeqControl._modelsAutoTest[serial];
                }
                model.ConnIp = Program.Config.Host;
                model.ConnPort = Program.Config.PortCli;
                model.ConnLogin = Program.Config.AdminLogin;
                model.ConnPass = Program.Config.AdminPassword;
                model.GroupStart = (int)groupStart;
                model.DeviceStart = (int)deviceStart;
                model.ObjectStart = objectStart;
                // Each user gets its own number ranges with a gap of one. With
                // StartNumberOfGroups=100 and AmountOfGroups=3, users start at groups 100, 104,
                // 108 and so on.
                groupStart += Program.Config.AmountOfGroups + 1;
                deviceStart += Program.Config.AmountOfDevices + 1;
                // With 13 objects per group and 3 groups, each next user's objects start 40
                // higher, for example 1000, 1040, 1080.
                objectStart += (int)(objectCount * Program.Config.AmountOfGroups + 1);
                //
                model.StartThr(PART_clientSeqControl._fenlevelService, PART_benchControl);
                if(isCreate)
                {
                    // A new model is added to the list only after StartThr has been called on it.
                    PART_clientSeqControl._modelsAutoTest.Add(model);
                }
            }
            #endregion //--------------------------------------------------------
        }
        /// <summary>Остановка сценария автоматического тестирования.</summary>
        public void StopAutoTest()
        {
            DateTime dtOLD = DateTime.Now;
            // The controller emulators are deleted and timed first, and only after that are the
            // client threads stopped.
            PART_benchControl.DeleteListPlugins();
            TimeSpan diff = (DateTime.Now - dtOLD);
            PART_clientSeqControl._fenlevelService.FenlevelTraceDebug("Удаление эмуляторов контроллеров ЗАВЕРШЕНО, прошло " + diff.ToString("c"));
            // StopThr is called on every model in the list, including any that this run did not
            // start.
            foreach (var item in PART_clientSeqControl._modelsAutoTest)
            {
                item.StopThr();
            }
        }

        #endregion //------------------------------------------------------------
    }

    /// <summary>Функция сравнения для выдачи оборудований, применяется для объединения ip-камер в одну группу</summary>
    public class DeviceItemSorter : ListViewExSorter
    {
        /// <summary>Сравнение значений по определенному полю.
        /// <param name="x">Левый операнд.</param>
        /// <param name="y">Правый операнд.</param>
        /// <param name="field">Имя поля.</param>
        /// <returns>Результат сравнения.</returns>
        /// </summary>
        public override int CompareByColumn(object x, object y, string field)
        {
            // Both items are cast directly, so any list item that is not a DbDeviceItem throws
            // InvalidCastException. The comparison for the named column is left to
            // DbDeviceItem.CompareTo.
            DbDeviceItem a = (DbDeviceItem)x;
            DbDeviceItem b = (DbDeviceItem)y;
            return a.CompareTo(b, field);
        }
    }
}
