// Stand-in for the monitoring server's device port; not the server itself.
// Each TCP connection is answered by the project's own MsrvAsync in server mode (IsServer, Listen):
// it acks auth, sync, config and test requests; record requests are printed and acked; SendCommand
// sends a command request on every open connection.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using SharpLib;

namespace DevicePort
{
    public class DevicePortServer
    {
        private TcpListener _listener;
        private readonly List<MsrvAsync> _links = new List<MsrvAsync>();

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Одна строка на пакет или событие.
        /// </summary>
        public event Action<string> Line;

        /// <summary>
        /// port = 0: свободный порт, см. Port.
        /// </summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();

            Thread thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        /// <summary>
        /// Запрос команды на каждое открытое соединение; подтверждения печатает MsrvAsync.
        /// </summary>
        public void SendCommand(byte adr, byte cmd, byte[] data)
        {
            lock (_links)
            {
                foreach (MsrvAsync msrv in _links)
                {
                    if (msrv.IsOpened) msrv.SendCommandReq(adr, cmd, data);
                }
            }
        }

        private void Print(string text)
        {
            Action<string> handler = Line;
            if (handler != null) handler(text);
        }

        private void AcceptLoop()
        {
            try
            {
                for (; ; )
                {
                    Socket sock = _listener.AcceptSocket();
                    Thread thread = new Thread(() => Serve(sock));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException)
            {
                // Stop
            }
        }

        private void Serve(Socket sock)
        {
            MsrvAsync msrv = new MsrvAsync("Server");
            // Пароль приборов по умолчанию: "11111".
            msrv.Init();
            msrv.ModTraceListener += message => Print(message.Format(false));
            msrv.OnWrite += (sender, data) => sock.Send(data);
            msrv.OnPacket += (sender, packet) => OnPacket(msrv, packet);
            msrv.Listen();
            lock (_links) _links.Add(msrv);

            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = sock.Receive(buffer)) > 0)
                {
                    byte[] chunk = Mem.Clone(buffer, 0, count);
                    // Ключ аутентификации версии 1.0 вычисляется от номера прибора из заголовка.
                    if (msrv.State == EProtoState.Listen)
                    {
                        int at = Encoding.ASCII.GetString(chunk).IndexOf("MSRV", StringComparison.Ordinal);
                        if (at >= 0 && chunk.Length >= at + 16)
                        {
                            byte[] head = MsrvAsync.Decode(chunk, at + 8, 8, MsrvAsync.GetKey1());
                            msrv.LocalId = head.GetByte32Ex(at + 12, Endianess.Little);
                        }
                    }
                    msrv.PutBuf(chunk);
                }
            }
            catch (SocketException)
            {
            }
            lock (_links) _links.Remove(msrv);
            sock.Close();
            Print(string.Format("Прибор {0}: соединение закрыто", msrv.LocalId));
        }

        private void OnPacket(MsrvAsync msrv, MsrvPacket packet)
        {
            if (packet.Typ != MsrvTyp.Req || packet.Sp != MsrvSubpacket.Record) return;

            byte[] data = packet.Data;
            int offset = 0;
            // Записи событий: 22 байта и данные длиной из байта 21.
            while (offset + 22 <= data.Length && data[offset] == (byte)MsrvRecordTyp.Event)
            {
                int size = 22 + data[offset + 21];
                MsrvRecordEvent evt = new MsrvRecordEvent();
                evt.Buffer = Mem.Clone(data, offset, Math.Min(size, data.Length - offset));
                offset += size;

                Print(string.Format("Событие: прибор {0}, раздел {1}, код {2} ({3}), данные {4}",
                    evt.StiId, evt.StiRazdel, evt.Event.Code, (MsrvEventTyp)evt.Event.Code,
                    evt.Event.Len > 0 ? evt.Event.Data[0].ToString() : "-"));
            }
            msrv.SendRecordAck(null);
        }
    }
}
