/*
 * Runs the device-side stack against a local server. A plugin set up as on the bench connects to
 * DevicePortServer or a SilentPeer, exchanges tests and events, and the checks read both the
 * plugin's trace log and the server's log lines. Progress comes from Poll.Until, which calls the
 * plugin's Poll between checks, so every wait passes the plugin as its module. Separate tests
 * cover a timer that registers another from its own callback, packet checking in MsrvAsync, and
 * the parser reaching a packet after junk bytes.
 */
using System.Text;

using DevicePort;
using SharpLib;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// Эмулятор прибора стенда: CPluginSocket -> ChannelSocket -> MsrvAsync -> CoreSocket.
    /// </summary>
    public class ControllerTests
    {
        // Как BenchControl.CreateListPlugins.
        public static CPluginSocket CreatePlugin(int port, Log log)
        {
            CPluginSocket plugin = new CPluginSocket();

            plugin.Init();
            plugin.DeviceTyp = MirevelDeviceTyp.Mirag_M8_03;
            plugin.Channel.Msrv.Ver = MsrvVersion.Ver_10;
            plugin.Channel.Msrv.TimeOut = 3000;
            plugin.Config.Pass = "11111";
            plugin.Config.Serial = 19800001;
            plugin.Config.Enable = false;
            plugin.Config.DestIp[0].Text = "localhost";
            // The port comes from the caller: the running server's port, a SilentPeer's port or a
            // port with no listener.
            plugin.Config.DestPort = (ushort)port;
            // Test period in seconds. The unreachable-port test expects it back as a 25-second
            // retry and a TimerTest.Period of 25000.
            plugin.Config.TestPeriod = 25;

            // The plugin's and the protocol's trace messages both go to one Log, so a wait can
            // match text from either layer.
            plugin.ModTraceListener += log.Add;
            plugin.Channel.Msrv.ModTraceListener += log.Add;
            return plugin;
        }

        [Fact]
        public void PluginConnectsTestsAndDeliversEvent()
        {
            Log server = new Log();
            DevicePortServer port = new DevicePortServer();
            port.Line += server.Add;
            port.Start(0, 0);

            Log log = new Log();
            // The plugin connects to whatever port the started server reports in port.Port.
            CPluginSocket plugin = CreatePlugin(port.Port, log);
            // Как BenchControl.Start из пункта меню "GRPS 2"
            plugin.Channel.Msrv.ConfigClient = MsrvConfigIdClient.Gsm_1;
            plugin.Channel.Msrv.ConfigNetwork = MsrvConfigIdNetwork.Network_2;
            plugin.Start();

            // Once the plugin is connected and the test timer is running, the server must have
            // logged exactly one CFG_REQ, carrying the client and network chosen above.
            Assert.True(Poll.Until(() => plugin.IsConnect && plugin.TimerTest.IsRun, 10000, plugin));
            Assert.Equal(1, server.Count("Принят CFG_REQ"));
            Assert.True(server.Has("Принят CFG_REQ (Client=Gsm_1, Network=Network_2)"));

            // A manual test must be acknowledged and must leave the test timer running again.
            plugin.SendTest();
            Assert.True(Poll.Until(() => log.Has("Принят TEST_ACK") && plugin.TimerTest.IsRun, 10000, plugin));

            // Два события в одном пакете записей
            plugin.SendEvent(7, 2, MsrvEventTyp.SEC_SHLEIF_ALARM, 3);
            plugin.SendEvent(8, 2, MsrvEventTyp.SEC_MODE_OFF, -1);
            Assert.True(Poll.Until(() => log.Has("События доставлены"), 10000, plugin));
            // Polls for one more second with no condition, so that a repeated delivery would have
            // time to reach the server log before the exact counts below are taken.
            Poll.Until(() => false, 1000, plugin);

            // Each event must appear in the server log exactly once. Data -1 is logged as a dash.
            Assert.Equal(1, server.Count("Событие: прибор 19800001, раздел 2, код 7 (SEC_SHLEIF_ALARM), данные 3"));
            Assert.Equal(1, server.Count("(SEC_MODE_OFF), данные -"));
            Assert.True(plugin.IsConnect);
            port.Stop();
        }

        [Fact]
        public void UnansweredRecordStaysQueued()
        {
            // The peer opens the exchange and answers tests but never acknowledges records, so the
            // event sent below can only end as undelivered.
            SilentPeer peer = new SilentPeer(19800001);

            Log log = new Log();
            CPluginSocket plugin = CreatePlugin(peer.Port, log);
            plugin.Start();
            Assert.True(Poll.Until(() => plugin.IsConnect && plugin.TimerTest.IsRun, 10000, plugin));

            plugin.SendEvent(1, 0, MsrvEventTyp.SEC_MODE_OFF, -1);

            Assert.True(Poll.Until(() => log.Has("События не доставлены"), 10000, plugin));
            Assert.False(log.Has("События доставлены"));
        }

        [Fact]
        public void PluginWithNothingListeningSchedulesNextTry()
        {
            Log log = new Log();
            // FreePort returns a port whose listener is already stopped, so every connection
            // attempt fails.
            CPluginSocket plugin = CreatePlugin(Poll.FreePort(), log);
            plugin.Start();

            // After the failure the plugin schedules a retry from TestPeriod: 25 seconds in the
            // message, 25000 in TimerTest.Period, and still no connection.
            Assert.True(Poll.Until(() => log.Has("Следующая попытка через 25 сек") && plugin.TimerTest.IsRun, 10000, plugin));
            Assert.False(plugin.IsConnect);
            Assert.Equal(25000, plugin.TimerTest.Period);
        }

        /// <summary>
        /// Обработчик таймера снимает свой таймер и заводит новый на потоке таймеров.
        /// </summary>
        [Fact]
        public void TimerCallbackDisposesItselfAndRegistersAnother()
        {
            // next is assigned on the timer thread and read by the polling loop on the test
            // thread.
            CoreTimer next = null;
            CoreTimer first = ServerTimer.Register((timer, data) =>
            {
                // The callback disposes the very timer that invoked it, then registers another
                // from the same thread. The test passes once that new 100 ms timer has run and
                // reports IsStop.
                timer.Dispose();
                next = ServerTimer.Register();
                next.Start(100);
                return 0;
            });
            first.Start(100);

            Assert.True(Poll.Until(() => next != null && next.IsStop, 3000));
        }

        [Fact]
        public void CheckPacketRejectsWrongKeyCrcAndLength()
        {
            // Builds a Ver_10 request with source id 5, key 1234 and a three-byte Test payload.
            // The first CheckPacket must read back 5 and the payload and accept the key 1234.
            byte[] packet = MsrvAsync.PreparePacket(MsrvVersion.Ver_10, MsrvTyp.Req, 0, 5, 1234, MsrvSubpacket.Test, new byte[] { 1, 2, 3 });

            MsrvPacket result = new MsrvPacket();
            Assert.Equal(MsrvError.Ok, MsrvAsync.CheckPacket(packet, 1234, ref result));
            Assert.Equal(MsrvSubpacket.Test, result.Sp);
            Assert.Equal(5u, result.SourceId);
            Assert.Equal(new byte[] { 1, 2, 3 }, result.Data);

            // A wrong key shows up only as a body checksum error: checking with 4321 instead of
            // 1234 gives CrcBody.
            Assert.Equal(MsrvError.CrcBody, MsrvAsync.CheckPacket(packet, 4321, ref result));

            byte[] header = (byte[])packet.Clone();
            // Flipping one bit at this offset must be caught by the header checksum. A change near
            // the end is caught by the body checksum.
            header[6] ^= 0x40;
            Assert.Equal(MsrvError.CrcHeader, MsrvAsync.CheckPacket(header, 1234, ref result));

            byte[] body = (byte[])packet.Clone();
            body[body.Length - 2] ^= 0x01;
            Assert.Equal(MsrvError.CrcBody, MsrvAsync.CheckPacket(body, 1234, ref result));

            // A packet one byte short is reported as ErrorLen, not as a checksum error.
            Assert.Equal(MsrvError.ErrorLen, MsrvAsync.CheckPacket(Mem.Clone(packet, 0, packet.Length - 1), 1234, ref result));
        }

        [Fact]
        public void ParserSkipsBytesBeforeSign()
        {
            byte[] auth = null;
            // Client and server share LocalId 5. Each captures what it would write instead of
            // using a socket, so the client's auth request becomes the server's input.
            MsrvAsync client = new MsrvAsync("Client");
            client.Init();
            client.LocalId = 5;
            client.OnWrite += (sender, data) => auth = data;
            client.SendAuthReq();

            byte[] ack = null;
            MsrvAsync server = new MsrvAsync("Server");
            server.Init();
            server.LocalId = 5;
            server.OnWrite += (sender, data) => ack = data;
            server.Listen();

            // Junk ASCII bytes come before the auth request in one buffer. The server must skip
            // them, reach Opened and write an answer.
            ByteList input = new ByteList(Encoding.ASCII.GetBytes("xxMSRxMx"));
            input.AddBuffer(auth);
            server.PutBuf(input.ToBuffer());

            Assert.Equal(EProtoState.Opened, server.State);
            Assert.NotNull(ack);
        }
    }
}
