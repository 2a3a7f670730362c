/*
 * Main window that drives a ProtoMsrv protocol session over a TCP SocketClient and holds a
 * database provider for the objects control. The constructor configures the database connection
 * and binds the protocol to the socket channel. It routes trace output from the socket, the
 * protocol and a nested control's service into the log memo, and hands itself to child controls as
 * their IDataProvider. Button handlers read values from the UI or the shared config on the UI
 * thread, then run each network call on a new thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using SharpLib;

namespace SymeRel
{
    public partial class MainWindow : Window, IDataProvider
    {
        #region Поля

        /// <summary>
        /// Its Channel is _channelTcp, so opening or closing the socket affects every later Auth,
        /// Sync, Config and test call.
        /// </summary>
        private ProtoMsrv _msrv;

        private SocketClient _channelTcp;

        private AlmeviaDbProvider _dbProvider;

        #endregion

        #region Свойства

        /// <summary>
        /// Host and port are read from the shared config on every access, so a change takes effect
        /// the next time the channel is opened.
        /// </summary>
        public string ServerAddr
        {
            get { return SharpLib.Program.Config.Host; }
        }

        public int ServerPort
        {
            get { return SharpLib.Program.Config.Port; }
        }

        public uint DeviceSerial
        {
            get { return (uint)SharpLib.Program.Config.TestSerial; }
        }

        public int DeviceTyp
        {
            get { return PART_textBoxDeviceTyp.Text.ToIntEx(); }
        }

        /// <summary>
        /// Index 0 maps to 1, and any other index, including -1 when nothing is selected, maps to
        /// 2. ButtonConfig_Click uses these 1/2 values, and ButtonTest_Click shifts them to 0/1;
        /// DeviceModem below follows the same rule.
        /// </summary>
        public int DeviceNet
        {
            get { return PART_comboBoxDeviceNet.SelectedIndex == 0 ? 1 : 2; }
        }

        public int DeviceModem
        {
            get { return PART_comboBoxDeviceModem.SelectedIndex == 0 ? 1 : 2; }
        }

        #endregion

        #region Конструктор

        public MainWindow()
        {
            InitializeComponent();

            PART_mainMenu.Init(MainMenuClick);

            _dbProvider = new AlmeviaDbProvider();
            _dbProvider.Database.BaseName = "mgs";
            _dbProvider.Database.Login = "root";
            _dbProvider.Database.Pass = "<db-password>";
            _dbProvider.Init();

            _channelTcp = new SocketClient();
            _msrv = new ProtoMsrv();
            _msrv.Channel = _channelTcp;
            // LocalId is assigned again before each Auth, because DeviceSerial rereads the config
            // on every access.
            _msrv.LocalId = DeviceSerial;
            _msrv.Ver = MsrvVersion.Ver_10;
            _msrv.TimeOut = 20000;

            // Socket, protocol and service traces share one handler, so their messages interleave
            // in the same log.
            _channelTcp.ModTraceListener += OnModuleTraceListener;
            _msrv.ModTraceListener += OnModuleTraceListener;

            PART_channel_Gprs_1.Init(this);
            PART_channel_Gprs_2.Init(this);
            PART_channel_Eth.Init(this);
            // The event sending control receives the three channel controls after each has been
            // initialized with this window.
            PART_eventSendControl.Init(this, PART_channel_Gprs_1, PART_channel_Gprs_2, PART_channel_Eth);
            PART_objectsControl.Init(this, _dbProvider);
            PART_objectsControl.PART_clientSeqControl._fenlevelService.ModTraceListener += OnModuleTraceListener;

            // Without mirevel.ini in the program folder, only the log is shown.
            if (Files.IsExists(SharpLib.Program.DirName + "\\mirevel.ini") == false)
            {
                // Без конфигурационного файла отображается только журнал
                PART_tabCtrlMain.Visibility = Visibility.Collapsed;
                // The log memo is then placed in row 1 and spans two rows.
                PART_gridSplitter.Visibility = Visibility.Collapsed;
                PART_logMemo.SetValue(Grid.RowProperty, 1);
                PART_logMemo.SetValue(Grid.RowSpanProperty, 2);
            }
        }

        #endregion

        #region IDataProvider

        /// <summary>
        /// Explicit interface implementation: controls given this window through Init can write
        /// lines to the log.
        /// </summary>
        void IDataProvider.AddMessage(string text)
        {
            PART_logMemo.AddLine(text);
        }

        #endregion

        #region Обработчики

        /// <summary>
        /// Errors are written in red and return early, so the plain AddLine below does not add them
        /// a second time.
        /// </summary>
        private void OnModuleTraceListener(ModuleTraceMessage message)
        {
            string text = message.Format(false);

            if (message.Level == DebugLevel.Error)
            {
                PART_logMemo.AddLineRed(text);
                return;
            }

            PART_logMemo.AddLine(text);
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shuts down the client sequence control before stopping the auto test.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            PART_objectsControl.PART_clientSeqControl.OnClose();
            PART_objectsControl.StopAutoTest();
        }

        private void MainMenuClick(MainMenuOperation operation)
        {
            switch (operation)
            {
                case MainMenuOperation.Exit:
                    Close();
                    break;

                case MainMenuOperation.AutotestStart:
                    PART_objectsControl.StartAutoTest();
                    break;

                case MainMenuOperation.AutotestStop:
                    PART_objectsControl.StopAutoTest();
                    break;

                case MainMenuOperation.About:
                    WindowAbout windowAbout = new WindowAbout();
                    windowAbout.ShowDialog();
                    break;

                case MainMenuOperation.Config:
                    WindowConfig windowConfig = new WindowConfig();
                    windowConfig.ShowDialog();
                    break;
            }
        }

        private void ButtonTcpOpen_Click(object sender, RoutedEventArgs e)
        {
            _channelTcp.RemoteIp = ServerAddr;
            _channelTcp.RemotePort = ServerPort;

            // Open runs on its own thread, with RemoteIp and RemotePort assigned first on the UI
            // thread.
            Thread thread = new Thread(() => _channelTcp.Open());
            thread.Start();
        }

        private void ButtonTcpClose_Click(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(() => _channelTcp.Close());
            thread.Start();
        }

        private void ButtonAuth_Click(object sender, RoutedEventArgs e)
        {
            _msrv.LocalId = DeviceSerial;

            Thread thread = new Thread(() => _msrv.Auth());
            thread.Start();
        }

        private void ButtonSync_Click(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(() => _msrv.Sync());
            thread.Start();
        }

        private void ButtonConfig_Click(object sender, RoutedEventArgs e)
        {
            // All Config* settings are assigned on the UI thread before the worker starts, so the
            // worker only uses the protocol object and never reads the combo boxes.
            _msrv.ConfigChannel = MsrvConfigIdChannel.Mi;

            if (DeviceModem == 1)
                _msrv.ConfigClient = MsrvConfigIdClient.Gsm_1;
            else
                _msrv.ConfigClient = MsrvConfigIdClient.Gsm_2;

            if (DeviceNet == 1)
                _msrv.ConfigNetwork = MsrvConfigIdNetwork.Network_1;
            else
                _msrv.ConfigNetwork = MsrvConfigIdNetwork.Network_2;

            Thread thread = new Thread(() => _msrv.Config());
            thread.Start();
        }

        private void ButtonTest_Click(object sender, RoutedEventArgs e)
        {
            // Combo box and slider values are captured into locals because WPF controls may only
            // be read on the UI thread, and the lambda uses these copies. The slider value is
            // truncated, so 3.7 becomes 3.
            int modem = DeviceModem - 1;
            int net = DeviceNet - 1;
            int level = (int)PART_slider.Value;

            Thread thread = new Thread(() => _msrv.SendTest(modem, net, level));
            thread.Start();
        }

        #endregion
    }
}
