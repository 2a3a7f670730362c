/*
 * Shows a bench of simulated devices as BenchItem rows, each tied by serial to a CPluginSocket
 * module that talks to the server named by the shared DataProvider. Init must run first: it stores
 * the providers, starts a 500 ms GUI timer and a 1000 ms sequence timer, and creates the plugin
 * lists and the lock object. UpdateList then tears down every plugin and rebuilds either the
 * database rows or the auto-test rows built from configuration counts, chosen by _isAutoTestMode.
 * The timer callbacks tick the active rows under the _isUpdating lock, and the public commands act
 * on the selected rows or their plugins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using SharpLib;
using System.Threading;
using System.Collections.ObjectModel;


namespace SymeRel
{
    /// <summary>
    /// Interaction logic for BenchControl.xaml
    /// </summary>
    public partial class BenchControl : UserControl
    {
        #region Internal constants

        /// <summary>
        /// Interval in milliseconds for the GUI timer; OnTimerUpdateGui also returns it after every
        /// tick.
        /// </summary>
        private const int GUI_TIMER_TICK = 500;
        /// <summary>
        /// Interval in milliseconds for the sequence timer, and also the factor that turns a random
        /// whole number drawn from the test period into a test-timer value, e.g. a draw of 7 gives
        /// 7000.
        /// </summary>
        private const int SEQ_TIMER_TICK = 1000;

        #endregion

        #region Internal data

        /// <summary>
        /// Source of the device and object tables that CreateListPlugins and LoadItems read.
        /// </summary>
        private AlmeviaDbProvider          _dbProvider;
        private BenchContextMenu         _contextMenu; 
        private CoreTimer                _timerGui;
        private CoreTimer                _timerSeqEvent;
        /// <summary>
        /// Lower bound in database mode: only devices with Serial at or above it get plugins, and
        /// only objects with Number at or above it get rows.
        /// </summary>
        private int                      _testNumber;
        private EventSeqControl          _eventSeqControl;
        private ClientSeqControl         _clientSeqControl;
        /// <summary>
        /// Rows for database mode; LoadItems replaces the collection rather than clearing it, so
        /// the list view and the timers keep the old one until they read the field again.
        /// </summary>
        private ObservableCollection<BenchItem>             _items;
        /// <summary>
        /// Plugins for database mode, one per device; created in Init, so DeleteListPlugins and
        /// UpdateList need Init to have run.
        /// </summary>
        private List<CPluginSocket>            _listPlugins;
        /// <summary>
        /// Lock object shared by the two Load methods and both timer callbacks, so a tick never
        /// walks a collection while a Load holds the lock.
        /// </summary>
        private object                   _isUpdating;

        /// <summary>
        /// Static, so every BenchControl shares it and the last Init call sets it;
        /// CreateListPlugins and LoadItemsAutoTest read the server address and port from it.
        /// </summary>
        public  static IDataProvider     DataProvider;

        #endregion

        #region Internal data for autotest

        /// <summary>
        /// Rows for auto-test mode; several rows share one device serial, one row per partition.
        /// </summary>
        private ObservableCollection<BenchItem>             _itemsAutoTest;
        /// <summary>
        /// Plugins for auto-test mode, one per generated device serial.
        /// </summary>
        private List<CPluginSocket>            _listPluginsAutoTest;
        /// <summary>
        /// Read at each call by UpdateList, the timer callbacks, GetSelectedPlugins and
        /// StopEventSeqAll, so it should be set before UpdateList to keep the shown rows and the
        /// ticked rows the same.
        /// </summary>
        public bool _isAutoTestMode; // выбран AutoTest

        #endregion

        #region Constructor

        /// <summary>
        /// Both row collections start empty so the timers have something to walk before the first
        /// UpdateList; the list view gets the context menu and a BenchItemSorter.
        /// </summary>
        public BenchControl()
        {
            InitializeComponent();
            _items          = new ObservableCollection<BenchItem>();
            _itemsAutoTest  = new ObservableCollection<BenchItem>();
            _contextMenu    = new BenchContextMenu(this);

            PART_listViewBench.ContextMenu = _contextMenu;
            PART_listViewBench.Sorter      = new BenchItemSorter();            
        }

        #endregion 

        #region Control interface methods

        /// <summary>
        /// Calls Init on both sequence controls before starting the timers, and registers each
        /// timer with its callback before starting it.
        /// </summary>
        public void Init(IDataProvider dataProvider, AlmeviaDbProvider dbProvider, int testNumber, EventSeqControl  eventSeqControl, ClientSeqControl clientSeqControl)
        {
            DataProvider     = dataProvider;
            _dbProvider      = dbProvider;
            _testNumber      = testNumber;
            _eventSeqControl = eventSeqControl;
            _eventSeqControl.Init();
            _clientSeqControl = clientSeqControl;
            _clientSeqControl.Init();


            _timerGui        = ServerTimer.Register(OnTimerUpdateGui);
            _timerGui.Start(GUI_TIMER_TICK);
            _timerSeqEvent   = ServerTimer.Register(OnTimerSeqEvent);
            _timerSeqEvent.Start(SEQ_TIMER_TICK);

            _listPlugins = new List<CPluginSocket>();
            _listPluginsAutoTest = new List<CPluginSocket>();
            _isUpdating  = new object();
        }

        /// <summary>
        /// Builds one plugin per database device with Serial at or above _testNumber, with a 3000
        /// ms protocol timeout and a test period of 25, aimed at the server's address and port, and
        /// registers each with CoreExecute. The plugins are not started here; Start does that for
        /// selected rows.
        /// </summary>
        private void CreateListPlugins()
        {            
            // Имя сервера разрешается один раз на весь список.
            string serverIp = DataProvider.ServerAddr.ToIpEx().ToString();
            var list =
                from dev in _dbProvider.Devices.Items
                where dev.Serial >= _testNumber
                select dev;

            foreach (DbDeviceItem value in list)
            {
                CPluginSocket plugin = new CPluginSocket();

                plugin.Init();
                plugin.DeviceTyp        = value.GetDeviceTyp();
                plugin.Channel.Msrv.Ver = MsrvVersion.Ver_10;
                plugin.Channel.Msrv.TimeOut = 3000;
                plugin.Config.Pass      = value.Pass;
                plugin.Config.Serial    = (uint)value.Serial;
                plugin.Config.Enable = false;
                plugin.Config.DestIp[0].Text = serverIp;
                plugin.Config.DestPort  = (ushort)DataProvider.ServerPort;
                plugin.Config.TestPeriod = 25;
                plugin.ModTraceListener += OnModTraceListener;

                // Each registration is undone by UnregisterModule in DeleteListPlugins.
                CoreExecute.RegisterModule(plugin);
                _listPlugins.Add(plugin);
            }       
     
        }

        /// <summary>
        /// Stops, unregisters and uninitialises every plugin of both modes, whichever mode is
        /// active, then empties both lists. ItemsSource is cleared so the view stops showing rows
        /// whose plugins are gone; the row collections themselves stay until the next Load replaces
        /// them.
        /// </summary>
        public void DeleteListPlugins()
        {
            foreach (CPluginSocket plugin in _listPlugins)
            {
                plugin.Stop();
                CoreExecute.UnregisterModule(plugin);
                plugin.Uninit();
            }

            _listPlugins.Clear();

            foreach (CPluginSocket plugin in _listPluginsAutoTest)
            {
                plugin.Stop();
                CoreExecute.UnregisterModule(plugin);
                plugin.Uninit();
            }

            _listPluginsAutoTest.Clear();

            PART_listViewBench.ItemsSource = null;
        }

        /// <summary>
        /// Gives each database row the plugin whose serial equals the row's serial, so several
        /// objects on one device share that plugin. SingleOrDefault throws if two plugins carry the
        /// same serial. A row with no match is left as constructed, which happens when an object
        /// passes the Number filter but its device fails the Serial filter.
        /// </summary>
        private void AttachPlugins()
        {
            foreach (BenchItem item in _items)
            {
                uint serial = (uint)item.Serial;          
                
                CPluginSocket plugin = 
                (
                    from x in _listPlugins 
                    where x.Config.Serial == serial 
                    select x
                ).SingleOrDefault();

                if (plugin != null)
                {
                    item.Plugin = plugin;
                }
            }

        }

        /// <summary>
        /// Same matching for auto-test rows; every partition row of a device gets the one plugin
        /// made for that serial.
        /// </summary>
        private void AttachPluginsAutoTest()
        {
            foreach (BenchItem item in _itemsAutoTest)
            {
                uint serial = (uint)item.Serial;

                CPluginSocket plugin =
                (
                    from x in _listPluginsAutoTest
                    where x.Config.Serial == serial
                    select x
                ).SingleOrDefault();

                if (plugin != null)
                {
                    item.Plugin = plugin;
                }
            }

        }

        /// <summary>
        /// Joins objects with Number at or above _testNumber to their device by DeviceId, so an
        /// object without a matching device is dropped, and makes one row per pair from the device
        /// serial, object number and Razdel. The new collection is built and assigned while holding
        /// _isUpdating.
        /// </summary>
        private void LoadItems()
        {
            ObservableCollection<DbObjectItem> listObjects = _dbProvider.Objects.Items;
            ObservableCollection<DbDeviceItem> listDevices = _dbProvider.Devices.Items;

            lock (_isUpdating)
            {
                var items =
                    from obj in listObjects
                    where obj.Number >= _testNumber
                    join dev in listDevices
                    on obj.DeviceId equals dev.Id
                    select new { objectItem = obj, devItem = dev };

                _items = new ObservableCollection<BenchItem>();

                foreach (var obj in items)
                {
                    _items.Add(new BenchItem(obj.devItem.Serial, obj.objectItem.Number, obj.objectItem.Razdel));
                }
            }            
        }

        /// <summary>
        /// Generates rows and plugins from configuration counts instead of the database. For each
        /// user, each group gets perUserInDev objects numbered on from the user's start; every
        /// AmountOfPartitions objects a new device serial and plugin are made, and k modulo
        /// AmountOfPartitions is the row's partition. Unlike database mode, plugins are created and
        /// registered here, inside the lock.
        /// </summary>
        private void LoadItemsAutoTest()
        {
            lock (_isUpdating)
            {
                _itemsAutoTest = new ObservableCollection<BenchItem>();

                string serverIp       = DataProvider.ServerAddr.ToIpEx().ToString();
                uint startUserSerial  = SharpLib.Program.Config.StartNumberOfGroups;
                uint startDevSerial   = SharpLib.Program.Config.StartNumberOfDevices;
                int startObjectNumber = (int)SharpLib.Program.Config.StartNumberOfObjects;
               
                // Objects per group, with any fraction dropped. Worked example: 2 devices, 2
                // partitions and 2 groups give 2; with device start 500 and object start 1000 the
                // rows are (500,1000,0), (500,1001,1), (501,1002,0), (501,1003,1). With 3 devices,
                // 2 partitions and 4 groups it gives 1, so only 4 objects and 2 devices are made.
                int perUserInDev = (int)(SharpLib.Program.Config.AmountOfDevices * SharpLib.Program.Config.AmountOfPartitions / SharpLib.Program.Config.AmountOfGroups);

                for (uint i = 0; i < SharpLib.Program.Config.AmountOfUsers; i++) 
                {                  
                    int userNumber    = (int)startUserSerial;
                    // Starts one below so the first increment, at k equal to 0, yields the user's
                    // first device serial.
                    int devSerial     = (int)startDevSerial - 1;
                    int objectNumber  = startObjectNumber;
                    // k runs across all groups of a user, so partition numbers and device changes
                    // continue from one group into the next.
                    int k             = 0;
                    for (int j = 0; j < SharpLib.Program.Config.AmountOfGroups; j++) 
                    {
                        userNumber++;
                        for (int l = 0; l < perUserInDev; l++) 
                        {
                            #region ADD CPluginSocket 
                            // A new device starts at every multiple of AmountOfPartitions, e.g. at
                            // k 0, 2, 4 for two partitions.
                            if (k % SharpLib.Program.Config.AmountOfPartitions == 0)
                            {
                                devSerial++;
                                CPluginSocket plugin = new CPluginSocket();

                                plugin.Init();
                                plugin.DeviceTyp = MirevelDeviceTyp.Mirag_M8_03;
                                plugin.Channel.Msrv.Ver = MsrvVersion.Ver_10;
                                // Longer protocol timeout than the 3000 ms used in database mode.
                                plugin.Channel.Msrv.TimeOut = 7000;
                                plugin.Config.Pass = "11111";
                                plugin.Config.Serial = (uint)devSerial;
                                plugin.Config.Enable = false;
                                plugin.Config.DestIp[0].Text = serverIp;
                                plugin.Config.DestPort = (ushort)DataProvider.ServerPort;
                                plugin.Config.TestPeriod = 25;
                                plugin.ModTraceListener += OnModTraceListener;

                                CoreExecute.RegisterModule(plugin);
                                _listPluginsAutoTest.Add(plugin);
                                
                            }
                            #endregion 

                            _itemsAutoTest.Add(new BenchItem(devSerial, objectNumber, (int)(k % SharpLib.Program.Config.AmountOfPartitions)));
                            objectNumber++;
                            k++;                            
                        }
                    }
                    // Each next user starts one past the previous block: in the example above the
                    // device start moves from 500 to 503, leaving 502 unused, and the object start
                    // from 1000 to 1005.
                    startUserSerial = startUserSerial + SharpLib.Program.Config.AmountOfGroups + 1;
                    startDevSerial = startDevSerial + SharpLib.Program.Config.AmountOfDevices + 1;
                    startObjectNumber = startObjectNumber + perUserInDev * (int)SharpLib.Program.Config.AmountOfGroups + 1;
                }

            }
            
        }

        /// <summary>
        /// Rebuilds the bench for the current mode. DeleteListPlugins runs first so no plugin of
        /// the previous build stays registered or running. Auto-test plugins are started at once;
        /// database plugins wait for Start.
        /// </summary>
        public void UpdateList()
        {
            DeleteListPlugins();

            if (_isAutoTestMode)
            {              
                LoadItemsAutoTest();
                AttachPluginsAutoTest();
                PART_listViewBench.ItemsSource = _itemsAutoTest; 

                // Every auto-test plugin gets a period of 25 and Gsm_1 with Network_1, and its
                // test timer is started with a random draw from the period times SEQ_TIMER_TICK,
                // so the plugins do not all start with the same timer value.
                foreach (CPluginSocket plugin in _listPluginsAutoTest)
                {
                    int period = 25;
                    plugin.Config.TestPeriod = period;
                    plugin.Channel.Msrv.ConfigClient = MsrvConfigIdClient.Gsm_1;
                    plugin.Channel.Msrv.ConfigNetwork = MsrvConfigIdNetwork.Network_1;
                    plugin.TimerTest.Start(Rand.GetInt(period) * SEQ_TIMER_TICK);
                    plugin.Start();
        }
            }
            else
            {            
            LoadItems();
            CreateListPlugins();
            AttachPlugins();

            PART_listViewBench.ItemsSource = _items;
        }
        }

        #endregion 

        #region Callbacks

        #region Module callback

        /// <summary>
        /// Receives each plugin's trace messages; any level other than Info is shown in red.
        /// </summary>
        private void OnModTraceListener(ModuleTraceMessage message)
        {
            string s = message.Format(false);

            if (message.Level != DebugLevel.Info)
            {
                PART_memo.AddLineRed(s);
            }
            else
            {
                PART_memo.AddLine(s);
            }
        }

        #endregion

        /// <summary>
        /// TryEnter skips this tick instead of blocking the timer thread while a Load holds the
        /// lock; the return value is the interval handed back to the timer.
        /// </summary>
        private int OnTimerUpdateGui(CoreTimer sender, object data)
        {
            if (Monitor.TryEnter(_isUpdating))
            {
                try
                {
                    if (_isAutoTestMode)
                    {
                        foreach (BenchItem item in _itemsAutoTest)
                        {
                            item.TickTimerGui();
                        }
                    }
                    else
                    {
                        foreach (BenchItem item in _items)
                        {
                            item.TickTimerGui();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_isUpdating);
                }
            }

            return GUI_TIMER_TICK;
        }

        /// <summary>
        /// Same skip-if-busy pattern as the GUI tick, calling TickTimerSeq on each row of the
        /// active mode.
        /// </summary>
        private int OnTimerSeqEvent(CoreTimer sender, object data)
        {
            if (Monitor.TryEnter(_isUpdating))
            {
                try
                {
                    if (_isAutoTestMode)
                    {
                        foreach (BenchItem item in _itemsAutoTest)
                        {
                            item.TickTimerSeq();
                        }
                    }
                    else
                    {                  
                        foreach (BenchItem item in _items)
                        {
                            item.TickTimerSeq();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(_isUpdating);
                }

            }
            return SEQ_TIMER_TICK;
         }

        #endregion

        /// <summary>
        /// Models held by the sequence control passed to Init.
        /// </summary>
        public ObservableCollection<EventSeqModel> GetEventSeqModels()
        {
            return _eventSeqControl.Models;
        }

        public ObservableCollection<ClientSeqModel> GetClientSeqModels()
        {
            return _clientSeqControl.Models;
        }

        /// <summary>
        /// Collects the selected rows that are BenchItem instances; with nothing selected the list
        /// is empty and the commands below do nothing.
        /// </summary>
        private List<BenchItem> GetSelectedItems()
        {
            List<BenchItem> selectItems = new List<BenchItem>();

            foreach (var value in PART_listViewBench.SelectedItems)
            {
                BenchItem item = value as BenchItem;
                if (item != null)
                {
                    selectItems.Add(item);
                }
            }

            return selectItems;
        }

        /// <summary>
        /// Maps selected rows to plugins of the active mode by serial. The join yields one plugin
        /// per selected row, so when several selected rows share a device, such as partitions in
        /// auto-test mode, that plugin appears several times, e.g. rows (500,1000) and (500,1001)
        /// both give plugin 500.
        /// </summary>
        private List<CPluginSocket> GetSelectedPlugins()
        {
            List<BenchItem> items = GetSelectedItems();
            if (_isAutoTestMode)
            {
                return
                    (
                        from benchItem in items
                        join plugin in _listPluginsAutoTest
                        on (uint)benchItem.Serial equals plugin.Config.Serial
                        select plugin
                    ).ToList();
            }

            return
            (
                from benchItem in items
                join plugin in _listPlugins
                on (uint)benchItem.Serial equals plugin.Config.Serial
                select plugin
            ).ToList();
        }

        /// <summary>
        /// Applies period, client and network to each selected plugin and starts it with a random
        /// test-timer value as in UpdateList; a plugin listed twice is configured and started
        /// twice.
        /// </summary>
        public void Start(int period, MsrvConfigIdClient client, MsrvConfigIdNetwork net)
        {
            List<CPluginSocket> list = GetSelectedPlugins();

            foreach (CPluginSocket plugin in list)
            {             
                plugin.Config.TestPeriod = period;
                plugin.Channel.Msrv.ConfigClient = client;
                plugin.Channel.Msrv.ConfigNetwork = net; 
                plugin.TimerTest.Start(Rand.GetInt(period) * SEQ_TIMER_TICK);
                plugin.Start();
            }
        }        

        /// <summary>
        /// Stops only the plugins behind the selected rows.
        /// </summary>
        public void Stop()
        {
            List<CPluginSocket> list = GetSelectedPlugins();

            foreach (CPluginSocket plugin in list)
            {
                plugin.Stop();
            }          
        }

        /// <summary>
        /// Stops the plugins of both modes regardless of _isAutoTestMode, but leaves them
        /// registered, unlike DeleteListPlugins.
        /// </summary>
        public void StopAll()
        {
            foreach (CPluginSocket plugin in _listPlugins)
            {
                plugin.Stop();
            }

            foreach (CPluginSocket plugin in _listPluginsAutoTest)
            {
                plugin.Stop();
            }            
        }

        public void SelectAll()
        {
            PART_listViewBench.SelectedAll();
        }

        /// <summary>
        /// Asks each selected plugin to send a test.
        /// </summary>
        public void SendTest()
        {
            List<CPluginSocket> list = GetSelectedPlugins();

            foreach (CPluginSocket plugin in list)
            {
                plugin.SendTest();
            }
        }

        /// <summary>
        /// Hands the event to each selected row rather than to plugins, so rows sharing a device
        /// each send; returns the number of selected rows.
        /// </summary>
        public int SendEvent(MsrvEventTyp code, int data)
        {
            List<BenchItem> list = GetSelectedItems();

            int counter = 0;

            foreach (BenchItem item in list)
            {
                item.SendEvent(code, data);
                counter++;
            }

            return counter;
        }

        public void SendGuardOn()
        {
            SendEvent(MsrvEventTyp.SEC_MODE_ON, 0);
        }

        public void SendGuardOff()
        {
            SendEvent(MsrvEventTyp.SEC_MODE_OFF, 0);
        }

        /// <summary>
        /// True sends the tamper fault event, false the tamper normal event.
        /// </summary>
        public void SendTamper(bool alarm)
        {
            if (alarm)
            {                
                SendEvent(MsrvEventTyp.GENERAL_TAMPER_FAULT, 0);
            }
            else
            {                
                SendEvent(MsrvEventTyp.GENERAL_TAMPER_NORM, 0);
            }
        }

        /// <summary>
        /// The shl argument goes out as the event's data value.
        /// </summary>
        public void SendAlarm(int shl)
        {
            SendEvent(MsrvEventTyp.SEC_SHLEIF_ALARM, shl);
        }

        public void SendFire(int shl)
        {
            SendEvent(MsrvEventTyp.SEC_SHLEIF_FIRE, shl);
        }

        public void SendWarning(int shl)
        {
            SendEvent(MsrvEventTyp.SEC_SHLEIF_WARNING, shl);
        }

        public void SendRestart()
        {
            SendEvent(MsrvEventTyp.SEC_RESTART, 4);
        }
       
        /// <summary>
        /// Starts the model's sequence on the selected rows only.
        /// </summary>
        public void StartEventSeq(EventSeqModel model)
        {
            List<BenchItem> listItems = GetSelectedItems();
            foreach (BenchItem item in listItems)
            {
                item.StartEventSeq(model, true);
            }              
        }

        public void StopEventSeq()
        {
            List<BenchItem> listItems = GetSelectedItems();
            foreach (BenchItem item in listItems)
            {
                item.StopEventSeq();
            }      
        }

        /// <summary>
        /// Stops sequences on every row of the active mode only, unlike StopAll, which stops the
        /// plugins of both modes.
        /// </summary>
        public void StopEventSeqAll()
        {
            if (_isAutoTestMode)
            {
                foreach (BenchItem item in _itemsAutoTest)
                {
                    item.StopEventSeq();
                }
            }
            else
            {
                foreach (BenchItem item in _items)
                {
                    item.StopEventSeq();
                }
            }
        }
    }
}
