/*
 * Shared TCP socket logic for client and server modules: a derived class sets WinSocket and the
 * addresses, calls RaiseOnConnect once connected and ExecuteReceive to start reading. The receive
 * thread raises OnReceive on that thread for each chunk, then, when the peer closes or a socket
 * error occurs, closes the socket and raises OnDisconnect with the last error text. Send catches
 * its own failures and records them in LastError instead of throwing.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Основа TCP-сокета: адреса, передача и поток приема. Принятые данные выдаются событием
    /// OnReceive; по завершении приема (разрыв или закрытие) - OnDisconnect.
    /// </summary>
    public class SocketCustom : ModuleBase
    {
        #region Private fields

        private const int RECEIVE_BUF_SIZE = 4096;

        private Socket _winSocket;
        private volatile bool _isRunning;
        private string _remoteIp;
        private int _remotePort;
        private string _localIp;
        private int _localPort;
        private string _lastError;

        #endregion

        #region Properties

        public Socket WinSocket
        {
            get { return _winSocket; }
            set { _winSocket = value; }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        public string RemoteIp
        {
            get { return _remoteIp; }
            set { _remoteIp = value; }
        }

        public int RemotePort
        {
            get { return _remotePort; }
            set { _remotePort = value; }
        }

        public string LocalIp
        {
            get { return _localIp; }
            set { _localIp = value; }
        }

        public int LocalPort
        {
            get { return _localPort; }
            set { _localPort = value; }
        }

        public string LastError
        {
            get { return _lastError; }
            set { _lastError = value; }
        }

        #endregion

        #region Events

        public event ModuleEventHandler OnConnect;

        public event ModuleDataReceivedEventHandler OnReceive;

        public event ModuleEventHandler OnDisconnect;

        #endregion

        #region Constructors

        /// <summary>
        /// The isServer flag only chooses the trace title.
        /// </summary>
        public SocketCustom(bool isServer)
            : base(ModuleTyp.SocketTcp, isServer ? "TcpServer" : "TcpClient")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ошибка передачи (сокет не открыт) - в LastError.
        /// </summary>
        public void Send(byte[] buffer)
        {
            try
            {
                _winSocket.Send(buffer);
            }
            catch (Exception ex)
            {
                // A null WinSocket also lands here as a NullReferenceException, so Send never
                // throws to the caller.
                LastError = ex.Message;
                TraceWarn("Ошибка передачи: " + ex.Message);
            }
        }

        protected void RaiseOnConnect(Socket sock)
        {
            TraceInfo(string.Format("Установлено Tcp {0}:{1}", RemoteIp, RemotePort));

            ModuleEventHandler handler = OnConnect;
            if (handler != null) handler(this, new ModuleEventArgs(ModuleEvent.ChannelOpened, ""));
        }

        /// <summary>
        /// Прием в отдельном потоке до разрыва соединения или закрытия сокета.
        /// </summary>
        protected void ExecuteReceive(Socket sock)
        {
            // Each call starts its own background thread, so it does not keep the process alive on
            // exit.
            Thread thread = new Thread(() => ReceiveLoop(sock));
            thread.Name = "Socket.Receive";
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReceiveLoop(Socket sock)
        {
            // One 4096-byte buffer serves every read; only its first count bytes, through
            // Mem.Clone, go to OnReceive.
            byte[] buffer = new byte[RECEIVE_BUF_SIZE];
            try
            {
                int count;
                // Receive returns 0 when the peer shuts down the connection, which ends the loop
                // the same way an exception does.
                while ((count = sock.Receive(buffer)) > 0)
                {
                    ModuleDataReceivedEventHandler handler = OnReceive;
                    if (handler != null) handler(this, Mem.Clone(buffer, 0, count));
                }
            }
            catch (Exception ex)
            {
                // A socket closed locally also throws out of Receive and lands here with its
                // message.
                LastError = ex.Message;
            }

            sock.Close();
            // Сокет уже заменен повторным Open: о старом не сообщаем.
            if (sock != _winSocket) return;

            // Reached only for the current socket, so IsRunning and OnDisconnect reflect the live
            // connection.
            IsRunning = false;

            TraceInfo("Закрыт Tcp");

            ModuleEventHandler disconnect = OnDisconnect;
            // LastError may still hold an earlier error text; a null one is sent as an empty
            // string.
            if (disconnect != null) disconnect(this, new ModuleEventArgs(ModuleEvent.ChannelClosed, LastError ?? ""));
        }

        #endregion
    }
}
