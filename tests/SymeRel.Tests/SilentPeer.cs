/*
 * Serves one device connection on a loopback port picked by the system. A background thread
 * accepts a single client and feeds each received chunk to an MsrvAsync in listening mode, which
 * writes its replies straight back to the socket. Drop closes that socket, which ends the read
 * loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;

using SharpLib;

namespace SymeRel.Tests
{
    /// <summary>
    /// Сервер МСРВ одного прибора на MsrvAsync без обработки записей: открывает обмен и
    /// подтверждает тесты, но записи не подтверждает; Drop разрывает соединение.
    /// </summary>
    public class SilentPeer
    {
        private readonly TcpListener _listener;
        private Socket _sock;

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public SilentPeer(uint serial)
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();

            // Accepting runs on a background thread, so the constructor returns at once and the
            // thread does not keep the process alive.
            Thread thread = new Thread(() => Serve(serial));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve(uint serial)
        {
            _sock = _listener.AcceptSocket();

            MsrvAsync msrv = new MsrvAsync("Peer");
            msrv.Init();
            msrv.LocalId = serial;
            msrv.OnWrite += (sender, data) => _sock.Send(data);
            msrv.Listen();

            byte[] buffer = new byte[4096];
            try
            {
                int count;
                // Only the bytes actually received are copied. The loop ends when the client
                // closes, or when a SocketException, as after Drop, interrupts Receive.
                while ((count = _sock.Receive(buffer)) > 0)
                {
                    msrv.PutBuf(Mem.Clone(buffer, 0, count));
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// _sock is set only once a client has been accepted, so tests call Drop after the
        /// connection is open.
        /// </summary>
        public void Drop()
        {
            _sock.Shutdown(SocketShutdown.Both);
            _sock.Close();
        }
    }
}
