/*
 * Runs ProtoMsrv over a SocketClient against DevicePortServer or a SilentPeer. Each protocol step
 * is called directly, and the tests check the server's log, the Break event on a dropped link and
 * the timeout on an unanswered record. The calls return their results directly, so polling is
 * needed only to wait for Break.
 */
using System.Diagnostics;

using DevicePort;
using SharpLib;
using Xunit;

namespace SymeRel.Tests
{
    /// <summary>
    /// Вкладка эмулятора и панели каналов: ProtoMsrv поверх SocketClient.
    /// </summary>
    public class EmulatorTests
    {
        private const uint SERIAL = 19800005;

        // Как MainWindow и ChannelTestControl.
        private static ProtoMsrv CreateMsrv(SocketClient channel, int port, int timeOut)
        {
            channel.RemoteIp = "localhost";
            channel.RemotePort = port;

            ProtoMsrv msrv = new ProtoMsrv();
            msrv.Channel = channel;
            msrv.LocalId = SERIAL;
            msrv.Ver = MsrvVersion.Ver_10;
            msrv.TimeOut = timeOut;
            return msrv;
        }

        [Fact]
        public void EmulatorAuthSyncConfigTestAndRecord()
        {
            Log server = new Log();
            DevicePortServer port = new DevicePortServer();
            port.Line += server.Add;
            port.Start(0, 0);

            SocketClient channel = new SocketClient();
            ProtoMsrv msrv = CreateMsrv(channel, port.Port, 5000);

            // The channel is opened by hand, then Auth, Sync and Config run one by one. After
            // Config the protocol reports IsOpened.
            Assert.True(channel.Open());
            Assert.True(msrv.Auth());
            Assert.True(msrv.Sync());
            msrv.ConfigClient = MsrvConfigIdClient.Gsm_2;
            msrv.ConfigNetwork = MsrvConfigIdNetwork.Network_2;
            Assert.True(msrv.Config());
            Assert.True(msrv.IsOpened);
            Assert.True(msrv.SendTest(1, 1, 40));

            MsrvRecordEvent evt = MsrvRecordEvent.Generate(MirevelDeviceTyp.Mirag_M8_03, (int)SERIAL, 1, 0, MsrvEventTyp.SEC_MODE_ON);
            Assert.Equal(EProtoError.None, msrv.SendRecord(evt));

            // Каждая кнопка передает только свой запрос
            Assert.Equal(1, server.Count("Принят AUTH_REQ"));
            Assert.Equal(1, server.Count("Принят SYNC_REQ"));
            Assert.Equal(1, server.Count("Принят CFG_REQ"));
            Assert.True(server.Has("Принят CFG_REQ (Client=Gsm_2, Network=Network_2)"));
            Assert.True(server.Has("Принят TEST_REQ (Модем=2, Сеть=2, Уровень=40)"));
            Assert.True(server.Has("Событие: прибор 19800005, раздел 0, код 2 (SEC_MODE_ON), данные -"));

            channel.Close();
            port.Stop();
        }

        [Fact]
        public void DroppedLinkRaisesBreak()
        {
            SilentPeer peer = new SilentPeer(SERIAL);
            SocketClient channel = new SocketClient();
            ProtoMsrv msrv = CreateMsrv(channel, peer.Port, 5000);
            bool broken = false;
            msrv.Break += (sender, args) => broken = true;

            // msrv.Open runs against the peer, which answers the opening exchange.
            Assert.True(channel.Open() && msrv.Open());

            // Closing the peer's socket must raise Break within 5 s and leave the protocol closed.
            peer.Drop();

            Assert.True(Poll.Until(() => broken, 5000));
            Assert.False(msrv.IsOpened);
        }

        [Fact]
        public void UnansweredRecordTimesOut()
        {
            SilentPeer peer = new SilentPeer(SERIAL);
            SocketClient channel = new SocketClient();
            ProtoMsrv msrv = CreateMsrv(channel, peer.Port, 1000);
            Assert.True(channel.Open() && msrv.Open());

            MsrvRecordEvent evt = MsrvRecordEvent.Generate(MirevelDeviceTyp.Mirag_M8_03, (int)SERIAL, 1, 0, MsrvEventTyp.SEC_MODE_ON);
            Stopwatch watch = Stopwatch.StartNew();

            // The peer never acknowledges records, so SendRecord waits out the 1000 ms timeout.
            // The elapsed time must fall between 900 and 3000 ms, and IsTimeout stays set.
            Assert.Equal(EProtoError.Timeout, msrv.SendRecord(evt));
            Assert.InRange(watch.ElapsedMilliseconds, 900, 3000);
            Assert.True(msrv.IsTimeout);
            channel.Close();
        }
    }
}
