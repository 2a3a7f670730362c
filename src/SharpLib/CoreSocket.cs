using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Асинхронный сокет канала: Connect только запускает подключение, результат виден в State.
    /// </summary>
    public class CoreSocket : ModuleBase
    {
        #region Private fields

        private SocketClient _client;
        /// <summary>
        /// Volatile because the connect thread and the disconnect handler write it while other
        /// threads read it.
        /// </summary>
        private volatile CoreSocketState _state;

        #endregion

        #region Properties

        public CoreSocketState State
        {
            get { return _state; }
        }

        #endregion

        #region Events

        public event CoreSocketReadEvent OnReceive;

        #endregion

        #region Constructors

        public CoreSocket()
            : base(ModuleTyp.Socket, "Socket")
        {
            _state = CoreSocketState.Closed;

            _client = new SocketClient();
            _client.OnReceive += ClientOnReceive;
            _client.OnDisconnect += ClientOnDisconnect;
        }

        #endregion

        #region Methods

        /// <summary>
        /// State: Opening, затем Opened или Closed.
        /// </summary>
        public void Connect(uint ip, ushort port)
        {
            _state = CoreSocketState.Opening;

            // The connect runs on its own thread, so Connect returns at once and callers poll
            // State.
            Thread thread = new Thread(
                delegate()
                {
                    if (_client.Connect(CoreIpAddr.ToText(ip), port))
                    {
                        _state = CoreSocketState.Opened;
                    }
                    else
                    {
                        TraceWarn("Ошибка Tcp: " + _client.LastError);
                        _state = CoreSocketState.Closed;
                    }
                }
            );
            // Background, so a pending connect does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        public void Disconnect()
        {
            _client.Close();
            _state = CoreSocketState.Closed;
        }

        public void SendBuffer(byte[] buffer)
        {
            _client.Send(buffer);
        }

        private void ClientOnReceive(object sender, byte[] buffer)
        {
            // The local copy means an unsubscribe between the check and the call cannot leave a
            // null handler.
            CoreSocketReadEvent handler = OnReceive;
            if (handler != null) handler(this, _client.WinSocket, buffer);
        }

        private void ClientOnDisconnect(object sender, ModuleEventArgs args)
        {
            // Only the state changes here; OnReceive subscribers get no separate notice.
            _state = CoreSocketState.Closed;
        }

        #endregion
    }
}
