// Stand-in for the monitoring server's device port; not the server itself.
// Each TCP connection is answered by the project's own MsrvAsync in server mode (IsServer, Listen):
// it acks auth, sync, config and test requests; record requests are printed and acked; SendCommand
// sends a command request on every open connection. On the client port it stands for the server's
// client side: each controller tamper event goes to every connected client library (stubs/ClientLib)
// as one line of event XML, the form InteractionDraviLor reads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using SharpLib;
using SharpLib.Hardware;

namespace DevicePort
{
    public class DevicePortServer
    {
        private TcpListener _listener;
        private TcpListener _listenerCli;
        private readonly List<MsrvAsync> _links = new List<MsrvAsync>();
        private readonly List<Socket> _clients = new List<Socket>();

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public int PortCli
        {
            get { return ((IPEndPoint)_listenerCli.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Одна строка на пакет или событие.
        /// </summary>
        public event Action<string> Line;

        /// <summary>
        /// Порт приборов и порт клиентов; 0 - свободный порт, см. Port и PortCli.
        /// </summary>
        public void Start(int port, int portCli)
        {
            _listener = Listen(port, Serve);
            _listenerCli = Listen(portCli, sock =>
            {
                lock (_clients) _clients.Add(sock);
                Print("Клиент: соединение открыто");
            });
        }

        public void Stop()
        {
            _listener.Stop();
            _listenerCli.Stop();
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

        private static TcpListener Listen(int port, Action<Socket> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();

            Thread thread = new Thread(() => AcceptLoop(listener, serve));
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void AcceptLoop(TcpListener listener, Action<Socket> serve)
        {
            try
            {
                for (; ; )
                {
                    Socket sock = listener.AcceptSocket();
                    Thread thread = new Thread(() => serve(sock));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // Stop, также до первого AcceptSocket
            }
        }

        /// <summary>
        /// Событие клиента по событию прибора: тип и подтип, которые читает программа
        /// (ClientSeqControl.OnEventDraviLorSimple); другие события клиентам не передаются.
        /// </summary>
        private void HandOn(MsrvEventTyp code)
        {
            MsrvEventSec sub;
            if (code == MsrvEventTyp.GENERAL_TAMPER_FAULT) sub = MsrvEventSec.TAMPER_ALARM;
            else if (code == MsrvEventTyp.GENERAL_TAMPER_NORM) sub = MsrvEventSec.TAMPER_NORM;
            else return;

            byte[] line = Encoding.ASCII.GetBytes(string.Format(
                "<eventlist><event><var name=\"Type\">{0}</var><var name=\"SubType\">{1}</var></event></eventlist>\n",
                (int)MsrvEventTyp.SEC_GUARD, (int)sub));
            lock (_clients)
            {
                foreach (Socket sock in _clients.ToArray())
                {
                    try
                    {
                        sock.Send(line);
                    }
                    catch (SocketException)
                    {
                        _clients.Remove(sock);
                    }
                }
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
            // Записи событий: 18 байт заголовка и атомарное событие фиксированного размера.
            int size = 18 + MsrvAtomicEvent.TOTAL_SIZE;
            while (offset + size <= data.Length && data[offset] == (byte)MsrvRecordTyp.Event)
            {
                MsrvRecordEvent evt = new MsrvRecordEvent();
                evt.Buffer = Mem.Clone(data, offset, size);
                offset += size;

                Print(string.Format("Событие: прибор {0}, раздел {1}, код {2} ({3}), данные {4}",
                    evt.StiId, evt.StiRazdel, evt.Event.Code, (MsrvEventTyp)evt.Event.Code,
                    evt.Event.Len > 0 ? evt.Event.Data[0].ToString() : "-"));
                HandOn((MsrvEventTyp)evt.Event.Code);
            }
            msrv.SendRecordAck(null);
        }
    }
}
