/*
 * Turns the МСРВ protocol into blocking calls over a SocketClient: Channel wires socket receives
 * into PutBuf and socket disconnects into Reset plus the Break event, and the constructor routes
 * OnWrite output to the socket. Each public call sends a request through MsrvAsync and then polls
 * every 10 ms until the task or sub-step changes or TimeOut milliseconds pass. Channel must be set
 * before anything is sent.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Блокирующий протокол МСРВ поверх TCP-сокета: каждый вызов отправляет запрос и ждет
    /// подтверждения не дольше TimeOut. Пакеты, их разбор и подтверждения - MsrvAsync.
    /// </summary>
    public class ProtoMsrv : MsrvAsync
    {
        #region Private fields

        private const int WAIT_STEP = 10;

        private SocketClient _channel;

        #endregion

        #region Properties

        /// <summary>
        /// Принятые сокетом данные идут в протокол, выход протокола - в сокет.
        /// </summary>
        public SocketClient Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                _channel.OnReceive += (sender, buffer) => PutBuf(buffer);
                _channel.OnDisconnect += ChannelOnDisconnect;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Разрыв соединения.
        /// </summary>
        public event ModuleEventHandler Break;

        #endregion

        #region Constructors

        public ProtoMsrv()
            : base("Msrv")
        {
            Init();
            // The lambda reads _channel when data is written, not at construction, so a Channel
            // set later is still used.
            OnWrite += (sender, data) => _channel.Send(data);
        }

        #endregion

        #region Private methods

        private bool Wait(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // done is checked before the time, so an already finished step returns true with no
            // sleep; with TimeOut 1000 the loop gives up after about 100 sleeps of 10 ms.
            while (!done())
            {
                if (watch.ElapsedMilliseconds > TimeOut) return false;
                Thread.Sleep(WAIT_STEP);
            }
            return true;
        }

        /// <summary>
        /// Один шаг установки: подтверждение завершает шаг, следующий запрос не передается.
        /// </summary>
        private bool Step(MsrvAsyncTask step, Action send)
        {
            // The step counts as answered once m_SubTask no longer equals step, whatever value
            // replaces it.
            m_SubTask = step;
            send();

            if (Wait(() => m_SubTask != step)) return true;

            TraceWarn("Нет ответа");
            // On timeout the sub-step is cleared to None before returning false.
            m_SubTask = MsrvAsyncTask.None;
            return false;
        }

        private EProtoError WaitSend()
        {
            if (Wait(() => Task != EProtoTask.Sending))
            {
                // A finished send with any result other than Ok maps to EProtoError.Send.
                return (Result == EProtoResult.Ok) ? EProtoError.None : EProtoError.Send;
            }

            TraceWarn("Ошибка передачи. Нет ответа");
            // The task is ended here with Timeout so the protocol does not stay in Sending.
            SetTask(EProtoTask.None, EProtoResult.Timeout);
            return EProtoError.Timeout;
        }

        private void ChannelOnDisconnect(object sender, ModuleEventArgs args)
        {
            Reset();

            ModuleEventHandler handler = Break;
            if (handler != null) handler(this, args);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Авторизация, синхронизация и конфигурация; true - все подтверждены за TimeOut.
        /// </summary>
        public override bool Open()
        {
            base.Open();

            // base.Open only starts opening; the wait covers the replies that finish it, and on
            // timeout Close is called and IsOpened then reports the outcome.
            if (!Wait(() => Task != EProtoTask.Opening))
            {
                TraceWarn("Нет ответа");
                Close();
            }
            return IsOpened;
        }

        public bool Auth()
        {
            return Step(MsrvAsyncTask.Auth, () => SendAuthReq());
        }

        public bool Sync()
        {
            return Step(MsrvAsyncTask.Sync, SendSyncReq);
        }

        public bool Config()
        {
            return Step(MsrvAsyncTask.Config, SendCfgReq);
        }

        public new bool SendTest(int modem, int net, int level)
        {
            base.SendTest(modem, net, level);
            return WaitSend() == EProtoError.None;
        }

        public new bool SendTest()
        {
            // The parameterless overload passes -1 for all three values.
            return SendTest(-1, -1, -1);
        }

        public EProtoError SendRecord(MsrvRecordEvent record)
        {
            SendRecord(record.Buffer);
            return WaitSend();
        }

        #endregion
    }
}
