/*
 * Tests one server channel by hand: a SocketClient carries a ProtoMsrv protocol object set up in
 * the constructor, and Typ picks the title and which modem and net buttons show. Init must supply
 * the data provider before connecting, since the trace handler and the connect handler read it.
 * Connect maps Typ and the buttons to a client and network config and opens the channel, then the
 * protocol, on a worker thread; the private IsConnect setter posts the indicator change to the
 * dispatcher. Incoming command requests are acknowledged automatically, and SendEvent sends
 * records on the open protocol.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Effects;
using SharpLib;

namespace SymeRel
{
    /// <summary>
    /// Interaction logic for ChannelTestControl.xaml
    /// </summary>
    public partial class ChannelTestControl : UserControl
    {
        private AlmeviaChannelTyp _typ;
        private IDataProvider  _dataProvider;
        private DropShadowEffect _dropShadowEffect;
        private ProtoMsrv      _msrv;
        private SocketClient   _channelTcp;
        
        /// <summary>
        /// Sets the title for the three known types, leaving it unchanged for any other. Eth hides
        /// the level and modem/net grids; Gprs_1 checks modem 1 and net 1 and hides the second
        /// buttons so no other choice is offered; Gprs_2 checks modem 1 and net 2 with both choices
        /// left visible.
        /// </summary>
        public AlmeviaChannelTyp Typ
        {
            get 
            {
                return _typ;
            }

            set 
            {
                _typ = value;
                switch (_typ)
                {
                    case AlmeviaChannelTyp.Gprs_1: 
                        PART_textBlockTitle.Text = "GRPS 1";
                        break;
                    case AlmeviaChannelTyp.Gprs_2: 
                        PART_textBlockTitle.Text = "GRPS 2";
                        break;
                    case AlmeviaChannelTyp.Eth: 
                        PART_textBlockTitle.Text = "Eth";
                        break;
                }

                if (_typ == AlmeviaChannelTyp.Eth)
                {
                    PART_gridLevel.Visibility = Visibility.Collapsed;
                    PART_gridModemNet.Visibility = Visibility.Collapsed;
                    return;
                }

                if (_typ == AlmeviaChannelTyp.Gprs_1)
                {
                    PART_buttonModem_1.IsChecked = true;
                    PART_buttonNet_1.IsChecked = true;

                    PART_buttonModem_2.Visibility = Visibility.Hidden;
                    PART_buttonNet_2.Visibility = Visibility.Hidden;
                    return;
                }

                if (_typ == AlmeviaChannelTyp.Gprs_2)
                {
                    PART_buttonModem_1.IsChecked = true;
                    PART_buttonNet_2.IsChecked = true;
                }                       
            }
        }

        /// <summary>
        /// The getter reads the protocol's open state, not the last value set. The setter only
        /// changes the visuals, posting them to the UI thread with BeginInvoke so worker threads
        /// can call it; the change shows up after the call returns.
        /// </summary>
        public bool IsConnect 
        {
            get
            { 
                return _msrv.IsOpened; 
            }
            private set
            {
                Application.Current.Dispatcher.BeginInvoke(
                     new Action(
                          () =>
                          {
                              if (value)
                              {
                                  PART_textBlockTitle.Effect = _dropShadowEffect;
                                  PART_buttonTest.IsEnabled = true;
                                  PART_textBlockTitle.FontWeight = FontWeights.Bold;
                              }
                              
                              else
                              {
                                  PART_textBlockTitle.Effect = null;
                                  PART_buttonTest.IsEnabled = false;
                                  PART_textBlockTitle.FontWeight = FontWeights.Normal;
                              }
                          }
                     )
                );              
            }
        }

        /// <summary>
        /// 0 only when the first modem button is checked; unchecked or indeterminate gives 1.
        /// </summary>
        public int Modem
        {
            get 
            {
                if (PART_buttonModem_1.IsChecked == true) return 0;
                return 1;
            }
        }

        public int Net
        {
            get
            {
                if (PART_buttonNet_1.IsChecked == true) return 0;
                return 1;
            }
        }

        /// <summary>
        /// Slider value truncated to an integer.
        /// </summary>
        public int Level
        {
            get
            {
                return (int)PART_slider.Value;
            }
        }

        /// <summary>
        /// Wires the protocol onto the TCP client with a 20000 ms timeout, subscribes to its break
        /// and packet events, and routes both modules' traces to the provider.
        /// </summary>
        public ChannelTestControl()
        {
            InitializeComponent();

            _channelTcp = new SocketClient();
            _msrv = new ProtoMsrv();
            _msrv.Channel = _channelTcp;
            _msrv.Ver = MsrvVersion.Ver_10;
            _msrv.TimeOut = 20000;
            _msrv.Break += OnBreakMsrv;
            _msrv.OnPacket += OnPacketMsrv;   
            _channelTcp.ModDebug = DebugLevel.On;
            _msrv.ModDebug       = DebugLevel.On;
            _channelTcp.ModTraceListener += OnModuleTraceListener;
            _msrv.ModTraceListener += OnModuleTraceListener;

            _dropShadowEffect = new DropShadowEffect
            {
                Color = Colors.Lime,
                Direction = 320,
                ShadowDepth = 1,
                BlurRadius = 30,
                Opacity = 1
            }; 
        }

        /// <summary>
        /// Acknowledges command requests by echoing the first two data bytes with a trailing zero,
        /// e.g. data starting 7, 3 gives the ack body 7, 3, 0 on the same subpacket. Other packets
        /// are ignored.
        /// </summary>
        private void OnPacketMsrv(object sender, MsrvPacket packet)
        {
            if (packet.Typ == MsrvTyp.Req && packet.Sp == MsrvSubpacket.Command)
            {
                int counter = packet.Data[0];
                MsrvCommandCode command = (MsrvCommandCode)packet.Data[1];

                byte[] body = new byte[3]{(byte)counter, (byte)command, 0};
                _msrv.SendPacket(MsrvTyp.Ack, _msrv.Key, packet.Sp, body);
            }

        }

        /// <summary>
        /// A break from the protocol clears the connected indicator.
        /// </summary>
        private void OnBreakMsrv(object sender, ModuleEventArgs args)
        {
            IsConnect = false;
        }

        /// <summary>
        /// Needs Init to have set _dataProvider, since traces are forwarded there.
        /// </summary>
        private void OnModuleTraceListener(ModuleTraceMessage message)
        {
            string s = message.Format(false);
            _dataProvider.AddMessage(s);
        }

        public void Init(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        /// <summary>
        /// Address, port and local id are read from the provider at each click. Eth maps to
        /// Ethernet with the Unknow network and Gprs_1 to Gsm_1 with Network_1; any other type uses
        /// the buttons, e.g. modem 2 and net 1 give Gsm_2 and Network_1.
        /// </summary>
        private void ButtonConnectClick(object sender, RoutedEventArgs e)
        {
            _channelTcp.RemoteIp   = _dataProvider.ServerAddr;
            _channelTcp.RemotePort = _dataProvider.ServerPort;

            _msrv.LocalId = _dataProvider.DeviceSerial;

            MsrvConfigIdClient  client;
            MsrvConfigIdNetwork network;

            if (Typ == AlmeviaChannelTyp.Eth)
            {
                client  = MsrvConfigIdClient.Ethernet;
                network = MsrvConfigIdNetwork.Unknow;
            }
            else if (Typ == AlmeviaChannelTyp.Gprs_1)
            {
                client  = MsrvConfigIdClient.Gsm_1;
                network = MsrvConfigIdNetwork.Network_1;
            }
            else
            {
                if (Modem == 1)
                {
                    client  = MsrvConfigIdClient.Gsm_2;
                }
                else
                {
                    client  = MsrvConfigIdClient.Gsm_1;
                }

                if (Net == 1)
                {
                    network = MsrvConfigIdNetwork.Network_2;
                }
                else
                {
                    network = MsrvConfigIdNetwork.Network_1;
                }
            }

            _msrv.ConfigClient   = client;
            _msrv.ConfigNetwork  = network;            

            // Opening runs on a new thread so the UI does not wait on the connection. The protocol
            // is opened only if the TCP channel opened, and a failed attempt leaves the indicator
            // unchanged; a TCP channel whose protocol did not open is closed again.
            Thread thread = new Thread(
                delegate()
                {
                    if (_channelTcp.Open() && _msrv.Open())
                    {
                        IsConnect = true;
                    }
                    else
                    {
                        _channelTcp.Close();
                    }
                }
            );
            thread.Start();
        }

        /// <summary>
        /// Closes the protocol before its TCP channel on a worker thread, then clears the
        /// indicator.
        /// </summary>
        private void ButtonDisconnectClick(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(
                delegate()
                {
                    _msrv.Close();
                    _channelTcp.Close();
                    IsConnect = false;
                }
            );
            thread.Start();
        }

        private void ButtonTestClick(object sender, RoutedEventArgs e)
        {
            // An Ethernet test carries no modem, net or level. The test waits for its ack on its
            // own thread, so the window does not wait.
            if (Typ == AlmeviaChannelTyp.Eth)
            {
                new Thread(() => _msrv.SendTest()).Start();
                return;
            }

            // Button and slider values are read here on the UI thread, before the worker thread
            // starts.
            int modem = Modem;
            int net   = Net;
            int level = Level;
            new Thread(() => _msrv.SendTest(modem, net, level)).Start();

        }

        /// <summary>
        /// Runs on the caller's thread and returns the protocol's error code for the record.
        /// </summary>
        public EProtoError SendEvent(MsrvRecordEvent evt)
        {
            return _msrv.SendRecord(evt);
        }
    }
}
