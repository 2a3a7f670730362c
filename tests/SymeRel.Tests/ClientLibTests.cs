/*
 * Integration tests for InteractionDraviLor, the wrapper around the server client library, run
 * against the DevicePort server stub on free loopback ports. Tests that work with records first
 * load the library, create a client and authorize it on the stub's client port, and they finish by
 * closing the client and stopping the server. Request builds a zero-terminated XML request, and
 * Create sends it through FenlevelIoCtrl and reads the four-byte id in the answer. The tamper test
 * also connects a controller plugin to the stub's device port. The empty-line test uses a bare
 * listener instead of the stub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

using DevicePort;
using DraviLor.Communication;
using DraviLor.Models;
using SharpLib;
using SharpLib.Hardware;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// Клиенты сервера через InteractionDraviLor и заглушку клиентской библиотеки (stubs/ClientLib),
    /// подключенную к порту клиентов заглушки сервера (stubs/DevicePort).
    /// </summary>
    public class ClientLibTests
    {
        /// <summary>
        /// The library is expected next to the test binaries.
        /// </summary>
        public static readonly string LIBRARY = Path.Combine(AppContext.BaseDirectory, "MS_ServerClientLib.dll");

        public static InteractionDraviLor Load()
        {
            InteractionDraviLor fenlevel = new InteractionDraviLor();
            string error = "";
            // If loading fails, the loader's error text becomes the assertion message.
            Assert.True(fenlevel.InitInteractionDraviLor(LIBRARY, ref error), error);
            return fenlevel;
        }

        private static byte[] Request(string xml)
        {
            // ToBufferEx encodes the XML, and a trailing zero byte ends the request.
            List<byte> buffer = new List<byte>(xml.ToBufferEx());
            buffer.Add(0);
            return buffer.ToArray();
        }

        /// <summary>
        /// Коды создания - как в ClientSeqModel: группа 105, устройство 101, объект 100.
        /// </summary>
        private static uint Create(InteractionDraviLor fenlevel, int client, int code, string xml)
        {
            byte[] answer = null;
            string error = "";
            Assert.True(fenlevel.FenlevelIoCtrl(client, code, Request(xml), ref answer, ref error), error);
            // The first four bytes of the answer are the new record's id, read with BitConverter
            // in machine byte order.
            return BitConverter.ToUInt32(answer, 0);
        }

        private static DevicePortServer StartServer()
        {
            DevicePortServer server = new DevicePortServer();
            // Port 0 lets the system choose free ports for both listeners; tests read them back
            // through Port and PortCli.
            server.Start(0, 0);
            return server;
        }

        /// <summary>
        /// Creates a user, group, device and object, attaches the device to the object, links the
        /// user to the object and checks that every record reads back.
        /// </summary>
        [Fact]
        public void ClientStoresUserGroupDeviceObjectAndLinks()
        {
            DevicePortServer server = StartServer();
            InteractionDraviLor fenlevel = Load();

            string error = "";
            int cli = fenlevel.CreateConnectionCli(ref error);
            Assert.True(fenlevel.Authorization(cli, "localhost", server.PortCli, "admin", "admin", ref error), error);

            uint user = fenlevel.AddUsers(cli, "<userlist><user><var name=\"ID\">0</var><var name=\"Role\">1</var>" +
                "<var name=\"Name\">Клиент " + cli + "</var></user></userlist>", ref error);
            // The XML ids are 0; the library returns the assigned ids, and later requests use
            // those.
            uint group = Create(fenlevel, cli, 105,
                "<objectgrouplist><objectgroup><var name=\"ID\">0</var><var name=\"Name\">Тест группа</var><var name=\"Number\">1000</var></objectgroup></objectgrouplist>");
            uint device = Create(fenlevel, cli, 101,
                "<devicelist><device><var name=\"ID\">0</var><var name=\"Number\">10000</var><var name=\"Name\">Тест устройство</var></device></devicelist>");
            uint obj = Create(fenlevel, cli, 100,
                "<objectlist><object><var name=\"ID\">0</var><var name=\"Group\">" + group + "</var><var name=\"Number\">100000</var>" +
                "<var name=\"DeviceID\">0</var><var name=\"Partition\">0</var><var name=\"Name\">Тест объект</var><var name=\"Settings\">CanMove=1</var><var name=\"State\">65536</var></object></objectlist>");

            byte[] answer = null;
            // The attach request is three 4-byte values, object id, device id and partition 1, for
            // 12 bytes in all.
            byte[] attach = BitConverter.GetBytes(obj).Concat(BitConverter.GetBytes(device)).Concat(BitConverter.GetBytes(1)).ToArray();
            // Привязка устройства и поиск устройства по номеру - как ClientSeqModel (400 и 6)
            Assert.True(fenlevel.FenlevelIoCtrl(cli, 400, attach, ref answer, ref error), error);
            // A successful attach answers with no bytes.
            Assert.Empty(answer);
            Assert.True(fenlevel.SetUserLink(cli, user, new List<uint> { obj }, ref error), error);

            Dictionary<uint, UserPCN> users = fenlevel.GetUsers(cli, ref error);
            Assert.Equal("Клиент " + cli, users[user].Name);
            Assert.Equal(new List<uint> { obj }, users[user].ListID);
            // Копия пользователя - со своими списками
            users[user].CloneUser().ListID.Clear();
            Assert.Equal(new List<uint> { obj }, users[user].ListID);

            Dictionary<uint, Group> groups = fenlevel.LoadGroups(cli, ref error);
            Assert.Equal("Тест группа", groups[group].Name);

            MyObject loaded = fenlevel.LoadObjects(cli, ref error)[obj];
            // The object was created with device 0 and partition 0. After the attach it must read
            // back the attached device id and partition 1, and its State of 65536 must load as
            // StateObj.Arm.
            Assert.Equal((int)device, loaded.DeviceID);
            Assert.Equal(1, loaded.Partition);
            Assert.Equal(StateObject.Arm, loaded.StateObj);

            // The device number 10000 is sent as four bytes, and the answer, parsed as XML, must
            // name the device created above.
            Assert.True(fenlevel.FenlevelIoCtrl(cli, 6, BitConverter.GetBytes(10000), ref answer, ref error), error);
            Assert.Contains("Тест устройство", fenlevel.CreateXml(answer, ref error).OuterXml);

            Assert.True(fenlevel.CloseConnectionCli(cli, ref error), error);
            server.Stop();
        }

        /// <summary>
        /// Автотест: тампер прибора стенда приходит клиенту как событие охраны (ClientSeqControl).
        /// </summary>
        [Fact]
        public void ControllerTamperReachesClientAsGuardEvent()
        {
            DevicePortServer server = StartServer();
            InteractionDraviLor fenlevel = Load();
            List<EventObj> events = new List<EventObj>();
            // Events arrive through the library's callback. The list is locked both there and in
            // the poll because the two may run on different threads.
            fenlevel.EventDraviLorSimple += (client, list) => { lock (events) events.AddRange(list); };
            string error = "";
            int cli = fenlevel.CreateConnectionCli(ref error);
            Assert.True(fenlevel.Authorization(cli, "localhost", server.PortCli, "admin", "admin", ref error), error);

            // The controller plugin connects to the stub's device port, and the test waits up to
            // 10000 for it to report a connection before sending.
            CPluginSocket plugin = ControllerTests.CreatePlugin(server.Port, new Log());
            plugin.Start();
            Assert.True(Poll.Until(() => plugin.IsConnect, 10000, plugin));
            // The stub answers a GENERAL_TAMPER_FAULT record by sending each connected client an
            // event line with type SEC_GUARD and subtype TAMPER_ALARM.
            plugin.SendEvent(1, 0, MsrvEventTyp.GENERAL_TAMPER_FAULT, 0);

            Assert.True(Poll.Until(() => { lock (events) return events.Count > 0; }, 10000, plugin));
            // Single also proves that exactly one event arrived.
            EventObj evt = events.Single();
            Assert.Equal((int)MsrvEventTyp.SEC_GUARD, evt.Type);
            Assert.Equal((int)MsrvEventSec.TAMPER_ALARM, evt.SubType);
            fenlevel.CloseConnectionCli(cli, ref error);
            server.Stop();
        }

        /// <summary>
        /// Пустая строка от сервера перед событием не уносит событие этого опроса.
        /// </summary>
        [Fact]
        public void EmptyLineBeforeEventLosesNoEvent()
        {
            // A bare listener on a free port takes the stub's place, so the test controls the
            // exact bytes the client receives.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            InteractionDraviLor fenlevel = Load();
            List<EventObj> events = new List<EventObj>();
            fenlevel.EventDraviLorSimple += (client, list) => { lock (events) events.AddRange(list); };
            string error = "";
            int cli = fenlevel.CreateConnectionCli(ref error);
            Assert.True(fenlevel.Authorization(cli, "localhost", ((IPEndPoint)listener.LocalEndpoint).Port, "admin", "admin", ref error), error);

            // Authorization has opened the client's connection, and AcceptSocket returns that
            // connection.
            using (Socket server = listener.AcceptSocket())
            {
                // An empty line comes first, then one event line; the event must still reach the
                // handler within 3000.
                server.Send(Encoding.ASCII.GetBytes("\n<eventlist><event><var name=\"Type\">1</var></event></eventlist>\n"));
                Assert.True(Poll.Until(() => { lock (events) return events.Count > 0; }, 3000));
            }
            fenlevel.CloseConnectionCli(cli, ref error);
            listener.Stop();
        }

        [Fact]
        public void MissingLibraryIsReported()
        {
            InteractionDraviLor fenlevel = new InteractionDraviLor();
            string error = "";

            // A missing library file makes initialization fail, leaves IsSuccessLoadDll false and
            // reports an error that starts with the not-loaded message.
            Assert.False(fenlevel.InitInteractionDraviLor(Path.Combine(AppContext.BaseDirectory, "MS_ServerClientLib_absent.dll"), ref error));
            Assert.False(fenlevel.IsSuccessLoadDll);
            Assert.StartsWith("Модуль связи с ПЦН не загружен", error);
        }

        [Fact]
        public void UnauthorizedAndRepeatedAuthorizationAreRefused()
        {
            DevicePortServer server = StartServer();
            InteractionDraviLor fenlevel = Load();
            string error = "";
            int cli = fenlevel.CreateConnectionCli(ref error);
            byte[] answer = null;

            // Где никто не слушает, клиент не авторизуется
            Assert.False(fenlevel.Authorization(cli, "localhost", Poll.FreePort(), "admin", "admin", ref error));
            // An operation before a successful authorization is refused with the not-authorized
            // message.
            Assert.False(fenlevel.FenlevelIoCtrl(cli, (int)FenlevelOperation.GetUsers, new byte[0], ref answer, ref error));
            Assert.Equal("Ошибка работы с ПЦН, клиент не авторизован", error);

            Assert.True(fenlevel.Authorization(cli, "localhost", server.PortCli, "admin", "admin", ref error), error);
            // A second authorization on the same client is refused, even with the same server and
            // credentials.
            Assert.False(fenlevel.Authorization(cli, "localhost", server.PortCli, "admin", "admin", ref error));
            Assert.Equal("Повторная авторизация, уже авторизован", error);

            // Группа по номеру (16, как ClientSeqModel): нет такой
            Assert.False(fenlevel.FenlevelIoCtrl(cli, 16, BitConverter.GetBytes(77), ref answer, ref error));
            fenlevel.CloseConnectionCli(cli, ref error);
            server.Stop();
        }
    }
}
