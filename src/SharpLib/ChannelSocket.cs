/*
 * Connects the channel state machine to a TCP socket and the Msrv protocol: bytes the socket
 * receives are pushed into the protocol, and bytes the protocol writes are sent on the socket.
 * Each Poll first lets the protocol run, then advances the current channel task. An outgoing open
 * chains a TCP connect and a protocol open as child tasks, and close chains them in reverse. Send
 * methods start a protocol exchange and queue a sending task that waits for its result. Reconnects
 * rotate through the configured addresses and port offsets unless a manual endpoint was given.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace SharpLib
{
    public class ChannelSocket : Channel
    {
        #region Static

        /// <summary>
        /// Number of reconnect attempts after a successful open that step only the port offset
        /// before address rotation begins.
        /// </summary>
        private const int CHANNEL_SOCKET_SUCCESS_TRY = 3;

        private const int CHANNEL_SOCKET_MAX_SIZE = 1024;

        #endregion

        #region Private fields

        private CoreSocket _sock;

        private MsrvAsync _msrv;

        /// <summary>
        /// Offset added to the configured port, cycling from 0 up to Config.Delta inclusive.
        /// </summary>
        private int m_DeltaPort;

        /// <summary>
        /// True right after a successful open, so the next TCP open reuses the same endpoint once
        /// instead of rotating.
        /// </summary>
        private bool m_LastConnect;

        private int m_CountPort;

        /// <summary>
        /// Set by OpenTCP so OnPollOpenTcp connects to m_DestIp and m_DestPort instead of the
        /// configured destinations; cleared by CloseTCP and Init.
        /// </summary>
        private bool m_Manual;

        private UInt32 m_DestIp;
        private UInt16 m_DestPort;

        private ChannelSocketConfig _config;

        #endregion

        #region Public properties

        public CoreSocket Sock
        {
            get
            {
                return _sock;
            }
        }

        public MsrvAsync Msrv
        {
            get
            {
                return _msrv;
            }
        }

        public ChannelSocketConfig Config
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        /// <summary>
        /// Depends only on the protocol's IsOpened, not on the socket state.
        /// </summary>
        public override bool IsOpened
        {
            get
            {
                return _msrv.IsOpened;
            }
        }

        public bool IsTimeout
        {
            get
            {
                return _msrv.IsTimeout;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor has already assigned ModIndex when this body runs, so the socket
        /// and protocol receive the channel's own index.
        /// </summary>
        public ChannelSocket() : base(ModuleTyp.ChannelSocket, "MsrvSocket", 0)
        {
            _sock = new CoreSocket();
            _sock.OnReceive += new CoreSocketReadEvent(SocketOnReceive);

            _msrv = new MsrvAsync("Msrv", 0);
            _msrv.OnWrite += new ProtoWriteEvent(MsrvOnWrite);

            _config = new ChannelSocketConfig();

            _msrv.ModIndex = ModIndex;
            _sock.ModIndex = ModIndex;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Hides Channel.Init rather than overriding it, so a call through a Channel-typed
        /// reference skips the protocol setup and endpoint reset done here.
        /// </summary>
        public void Init()
        {
            base.Init();

            _msrv.Init();

            m_Manual = false;
            m_DestIp = 0;
            m_DestPort = 0;

            ExecuteState = CoreExecuteState.Active;
        }

        /// <summary>
        /// Marks the module asleep before resetting tasks and tearing down the socket and protocol.
        /// </summary>
        public void Uninit()
        {
            ExecuteState = CoreExecuteState.Sleep;

            base.Uninit();

            _sock.Disconnect();
            _msrv.Uninit();
        }

        #endregion

        #region Private methods

        private void SocketOnReceive(CoreSocket sender, Socket sock, byte[] buffer)
        {
            _msrv.PutBuf(buffer);
        }

        private void MsrvOnWrite(ProtoBase sender, byte[] data)
        {
            _sock.SendBuffer(data);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The protocol is polled before dispatch, so a task step sees protocol state updated in
        /// the same Poll. A task with no case, such as CHANNEL_TASK_OPEN_IN queued by Open(false),
        /// ends at once with no error.
        /// </summary>
        protected override void OnPoll(ETaskChannel task, int subtask)
        {
            _msrv.Poll();

            switch (task)
            {
                case ETaskChannel.CHANNEL_TASK_NONE:
                    OnPollNone();
                    break;
                case ETaskChannel.CHANNEL_TASK_OPEN_OUT:
                    OnPollOpenOut(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_CLOSE:
                    OnPollClose(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_OPEN_TCP:
                    OnPollOpenTcp(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_CLOSE_TCP:
                    OnPollCloseTcp(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_OPEN_PROTO:
                    OnPollOpenProto(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_CLOSE_PROTO:
                    OnPollCloseProto(subtask);
                    break;
                case ETaskChannel.CHANNEL_TASK_SENDING:
                    OnPollSend();
                    break;
                default:
                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    break;
            }
        }

        /// <summary>
        /// Runs on every idle Poll: if the socket has closed while the protocol still reports
        /// Opened, the protocol is reset.
        /// </summary>
        private void OnPollNone()
        {
            if ((_msrv.State == EProtoState.Opened) && (_sock.State == CoreSocketState.Closed))
            {
                TraceWarn("Канал разорван");

                _msrv.Reset();
            }
        }

        /// <summary>
        /// Steps 1 and 2 start the TCP open and then the protocol open as child tasks. If either
        /// child fails, the task resumes at step 50, which falls to the default and ends with
        /// CODE_CHANNEL_ERR_OPEN. Step 3 records the success and arms three port-only retries for
        /// later reconnects.
        /// </summary>
        private void OnPollOpenOut(int subtask)
        {
            switch (subtask)
            {
                case 1:
                    ADD_CALLBACK_TASK(ETaskChannel.CHANNEL_TASK_OPEN_TCP, 2, 50);
                    break;
                case 2:
                    ADD_CALLBACK_TASK(ETaskChannel.CHANNEL_TASK_OPEN_PROTO, 3, 50);
                    break;
                case 3:
                    TraceInfo("Канал открыт");

                    m_LastConnect = true;
                    m_CountPort = CHANNEL_SOCKET_SUCCESS_TRY;

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    break;
                default:
                    TraceWarn("Ошибка открытия канала");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_OPEN);
                    break;
            }
        }

        /// <summary>
        /// Both outcomes of each child resume at the same step, so the socket is closed even when
        /// the protocol close reports an error; step 3 ends the close without an error.
        /// </summary>
        private void OnPollClose(int subtask)
        {
            switch (subtask)
            {
                case 1:
                    ADD_CALLBACK_TASK(ETaskChannel.CHANNEL_TASK_CLOSE_PROTO, 2, 2);
                    break;
                case 2:
                    ADD_CALLBACK_TASK(ETaskChannel.CHANNEL_TASK_CLOSE_TCP, 3, 3);
                    break;
                default:
                    TraceInfo("Канал закрыт");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    break;
            }
        }

        /// <summary>
        /// Step 1 picks the endpoint and starts the connect. Later steps wait until the socket is
        /// Opened or Closed; any other state leaves the task for the next Poll. With DestPort 5000
        /// and offset 2 the connect goes to port 5002.
        /// </summary>
        private void OnPollOpenTcp(int subtask)
        {
            UInt32 ip;
            UInt16 port;
            int pos;

            if (subtask == 1)
            {
                if (m_Manual == false)
                {
                    if (m_LastConnect == false)
                    {
                        ChangeDestPoint();
                    }
                    else
                    {
                        m_LastConnect = false;
                    }

                    pos = GetPos(0);
                    ip = _config.GetIp(pos);
                    port = (UInt16)(_config.GetPort(pos) + m_DeltaPort);
                }
                else
                {
                    ip = m_DestIp;
                    port = m_DestPort;
                }

                TraceInfo("Установка Tcp");

                _sock.Connect(ip, port);
                
                NEXT_TASK();
            }
            else
            {
                CoreSocketState state = _sock.State;

                if (state == CoreSocketState.Opened)
                {
                    TraceInfo("Установлено Tcp");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                }
                else if (state == CoreSocketState.Closed)
                {
                    TraceWarn("Ошибка установки Tcp");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_OPEN);
                }
            }
        }

        /// <summary>
        /// Step 1 ends at once if the socket is already closed; otherwise it disconnects, and step
        /// 2 waits for the Closed state.
        /// </summary>
        private void OnPollCloseTcp(int subtask)
        {
            switch (subtask)
            {
                case 1:
                    if (_sock.State != CoreSocketState.Closed)
                    {
                        TraceInfo("Закрытие Tcp");

                        _sock.Disconnect();

                        NEXT_TASK();
                    }
                    else
                    {
                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    }
                    break;
                case 2:
                    if (_sock.State == CoreSocketState.Closed)
                    {
                        TraceInfo("Закрыт Tcp");

                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    }
                    break;
            }
        }

        /// <summary>
        /// If the protocol is already open, the task ends successfully at once. Otherwise the
        /// password and serial are applied before Open; the client and network stay as the caller
        /// set them (BenchControl.Start).
        /// </summary>
        private void OnPollOpenProto(int subtask)
        {
            if (subtask == 1)
            {
                if (_msrv.State != EProtoState.Opened)
                {
                    TraceInfo("Установка Msrv");

                    _msrv.Pass = _config.Pass;
                    _msrv.LocalId = _config.Serial;
                    _msrv.ConfigChannel = MsrvConfigIdChannel.Mi;

                    _msrv.Open();
                    
                    NEXT_TASK();
                }
                else
                {
                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                }
            }
            else
            {
                // If the socket closes while the protocol is opening, the step fails with
                // CODE_CHANNEL_ERR_PROTO without waiting for the protocol to finish.
                if (_sock.State == CoreSocketState.Closed)
                {
                    TraceWarn("Ошибка установки Msrv");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_PROTO);
                }
                else if (_msrv.Task == EProtoTask.None)
                {
                    if (_msrv.Result == EProtoResult.Ok)
                    {
                        TraceInfo("Установлен Msrv");

                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    }
                    else
                    {
                        TraceWarn("Ошибка установки Msrv");

                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_PROTO);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the protocol if it is not closed already and waits until its task returns to
        /// None. The task ends without an error whatever the protocol result.
        /// </summary>
        private void OnPollCloseProto(int subtask)
        {
            if (subtask == 1)
            {
                if (_msrv.State != EProtoState.Closed)
                {
                    TraceInfo("Закрытие Msrv");

                    _msrv.Close();

                    NEXT_TASK();
                }
                else
                {
                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                }
            }
            else
            {
                if (_msrv.Task == EProtoTask.None)
                {
                    TraceInfo("Закрыт Msrv");

                    if (_msrv.Result == EProtoResult.Ok)
                    {
                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    }
                    else
                    {
                        DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the protocol exchange started by a Send method. A dropped socket aborts first
        /// with CODE_CHANNEL_ERR_ABORT; a finished exchange with a result other than Ok ends with
        /// CODE_CHANNEL_ERR_TIME_OUT.
        /// </summary>
        private void OnPollSend()
        {
            if ((_msrv.State == EProtoState.Opened) && (_sock.State == CoreSocketState.Closed))
            {
                TraceWarn("Канал разорван");

                _msrv.Reset();

                DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_ABORT);
                return;
            }

            if (_msrv.Task == EProtoTask.None)
            {
                if (_msrv.Result == EProtoResult.Ok)
                {
                    TraceInfo("Передача выполнена");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_NONE);
                }
                else
                {
                    TraceWarn("Нет ответа");

                    DELETE_TASK(EErrorChannel.CODE_CHANNEL_ERR_TIME_OUT);
                }
            }
        }

        /// <summary>
        /// Advances the offset and wraps past Delta: with Delta 2 it goes 0, 1, 2, 0. A Delta of
        /// zero or less keeps it at 0.
        /// </summary>
        private int ChangePort()
        {
            int maxPort = _config.Delta;

            if (++m_DeltaPort > maxPort)
            {
                m_DeltaPort = 0;
            }

            return m_DeltaPort;
        }

        private bool ChangeIP()
        {
            return NextPos(0);
        }

        /// <summary>
        /// After a success, the first three calls only step the port offset. Once that count is
        /// used up, each call tries the other address position, and it also steps the port when no
        /// move happened or the move landed on position 0. Example: Delta 1, both addresses set,
        /// count 0, position 0, offset 0; successive calls give position 1 offset 0, then position
        /// 0 offset 1, then position 1 offset 1.
        /// </summary>
        private void ChangeDestPoint()
        {
            if (m_CountPort > 0)
            {
                ChangePort();
                --m_CountPort;
                return;
            }

            bool isChange = ChangeIP();

            int pos = GetPos(0);
            if (isChange == false || pos == 0)
            {
                ChangePort();
            }
        }

        /// <summary>
        /// Ignores net and always checks position 0's table entry. With no port it fails; with a
        /// usable current address it passes; otherwise it tries to move to the other position and
        /// passes only if that move succeeded, so it can change the stored position.
        /// </summary>
        protected override bool CheckFlag(int net)
        {
            if (_config.DestPort == 0)
            {
                return false;
            }

            if (CheckPos(0, GetPos(0)))
            {
                return true;
            }

            NextPos(0);
            if (CheckPos(0, GetPos(0)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignores net; a position is usable when its configured address and the shared port are
        /// both nonzero. pos indexes the four-entry address array.
        /// </summary>
        protected override bool CheckPos(int net, int pos)
        {
            UInt32 ip = _config.DestIp[pos].Value;
            int port = _config.DestPort;

            if ((ip != 0) && (port != 0))
            {
                return true;
            }

            return false;
        }


        private void SetMainIP()
        {
            m_CountPort = 0;
            SetPos(0, 0);
        }

        private int GetNumIP()
        {
            return GetPos(0);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True for any socket state other than Closed.
        /// </summary>
        public bool CheckTCP()
        {
            return (_sock.State != CoreSocketState.Closed);
        }


        public int GetMaxSize()
        {
            return CHANNEL_SOCKET_MAX_SIZE;
        }

        /// <summary>
        /// Each Send method starts the protocol exchange before queuing the sending task, and
        /// queuing replaces any task in progress.
        /// </summary>
        public void SendTest(int modem, int net, int level)
        {
            TraceInfo("Передача теста");

            _msrv.SendTest(modem, net, level);

            ADD_TASK(ETaskChannel.CHANNEL_TASK_SENDING);
        }

        public void SendRecord(byte[] buf)
        {
            TraceInfo("Передача записей");

            _msrv.SendRecord(buf);

            ADD_TASK(ETaskChannel.CHANNEL_TASK_SENDING);
        }

        /// <summary>
        /// Concatenates each record's buffer in list order into one buffer, sent as a single record
        /// transfer.
        /// </summary>
        public void SendRecord(List<MsrvRecordEvent> records)
        {
            ByteList writer = new ByteList();

            foreach (MsrvRecordEvent item in records)
            {
                byte[] data = item.Buffer;
                writer.AddBuffer(data);
            }

            byte[] buf = writer.ToBuffer();

            SendRecord(buf);
        }

        public void SendService(TimePacked time)
        {
            TraceInfo("Передача сервисного пакета");

            int sp = 3;
            UInt32 n = 0;
            _msrv.SendService(time, sp, n);

            ADD_TASK(ETaskChannel.CHANNEL_TASK_SENDING);
        }

        /// <summary>
        /// Only request packets queue a sending task that waits for a reply; other types are
        /// written and nothing waits on them.
        /// </summary>
        public void SendPacket(MsrvPacket packet)
        {
            TraceInfo("Передача пакета");

            _msrv.SendPacket(packet.Typ, packet.Sp, packet.Data);

            if (packet.Typ == MsrvTyp.Req)
            {
                ADD_TASK(ETaskChannel.CHANNEL_TASK_SENDING);
            }
        }

        /// <summary>
        /// Manual mode persists after the connect, so later TCP opens reuse this endpoint until
        /// CloseTCP or Init clears it.
        /// </summary>
        public void OpenTCP(UInt32 ip, UInt16 port)
        {
            m_Manual = true;
            m_DestIp = ip;
            m_DestPort = port;

            ADD_TASK(ETaskChannel.CHANNEL_TASK_OPEN_TCP);
        }

        /// <summary>
        /// If the protocol is not open yet, a socket that is closed makes this fail with
        /// CODE_CHANNEL_ERR_PROTO.
        /// </summary>
        public void OpenProto()
        {
            ADD_TASK(ETaskChannel.CHANNEL_TASK_OPEN_PROTO);
        }

        public void CloseTCP()
        {
            m_Manual = false;

            ADD_TASK(ETaskChannel.CHANNEL_TASK_CLOSE_TCP);
        }

        #endregion
    }
}
