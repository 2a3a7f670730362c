/*
 * Base for a protocol that runs over a channel it does not hold itself: derived classes implement
 * DoOpen, DoClose, DoPoll and PutBuf, pass outgoing bytes to OnWrite subscribers through
 * RaiseEventWrite, and report progress through SetTask and SetState. Open and Close mark the task,
 * then call the derived step; a true return finishes the task at once, while a false one leaves it
 * running until later incoming data leads to SetState.
 */
namespace SharpLib
{
    /// <summary>
    /// Базовый протокол. State - установлен ли обмен, Task - выполняемая задача (открытие,
    /// закрытие, передача), Result - итог последней задачи. Задача завершается через SetState или
    /// SetTask(None, ...). Данные для передачи выдаются событием OnWrite, принятые подаются в PutBuf.
    /// </summary>
    public abstract class ProtoBase : ModuleBase, ICoreExecuteModule
    {
        #region Private fields

        private EProtoState _state;
        private EProtoTask _task;
        private EProtoResult _result;
        private CoreExecuteState _executeState;

        #endregion

        #region Properties

        public EProtoState State
        {
            get { return _state; }
        }

        public EProtoTask Task
        {
            get { return _task; }
        }

        public EProtoResult Result
        {
            get { return _result; }
        }

        public bool IsOpened
        {
            get { return _state == EProtoState.Opened; }
        }

        public bool IsTimeout
        {
            get { return _result == EProtoResult.Timeout; }
        }

        public CoreExecuteState ExecuteState
        {
            get { return _executeState; }
            set { _executeState = value; }
        }

        #endregion

        #region Events

        public event ProtoWriteEvent OnWrite;

        public event ModuleEventHandler OnError;

        public event ModuleEventHandler OnSend;

        #endregion

        #region Constructors

        protected ProtoBase(ModuleTyp typ, string title, int index)
            : base(typ, title, index)
        {
        }

        #endregion

        #region Abstract

        protected abstract bool DoOpen();

        protected abstract bool DoClose();

        protected abstract void DoPoll();

        public abstract void PutBuf(byte[] buf);

        #endregion

        #region Public methods

        /// <summary>
        /// Запуск открытия; true, если протокол открылся сразу.
        /// </summary>
        public virtual bool Open()
        {
            // Opening with result Ok is set before DoOpen; when DoOpen returns false the task
            // stays Opening and State is unchanged, so the method returns false unless State was
            // already Opened.
            SetTask(EProtoTask.Opening, EProtoResult.Ok);
            if (DoOpen())
            {
                SetState(EProtoState.Opened, EProtoResult.Ok);
            }
            return IsOpened;
        }

        public virtual void Close()
        {
            SetTask(EProtoTask.Closing, EProtoResult.Ok);
            // As with Open: false from DoClose leaves the Closing task pending for the derived
            // class to finish.
            if (DoClose())
            {
                SetState(EProtoState.Closed, EProtoResult.Ok);
            }
        }

        /// <summary>
        /// Сброс в закрытое состояние без обмена (канал разорван).
        /// </summary>
        public void Reset()
        {
            // Unknow as the result separates a dropped channel from a Closed state reached through
            // Close, whose result is Ok.
            SetState(EProtoState.Closed, EProtoResult.Unknow);
        }

        public void Poll()
        {
            DoPoll();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Setting a state always clears the task to None; ProtoMsrv waits for exactly that change.
        /// </summary>
        protected void SetState(EProtoState state, EProtoResult result)
        {
            _state = state;
            _task = EProtoTask.None;
            _result = result;
        }

        /// <summary>
        /// Changes task and result but leaves State; SetTask(None, result) ends a task without a
        /// state change, as for a send that timed out.
        /// </summary>
        protected void SetTask(EProtoTask task, EProtoResult result)
        {
            _task = task;
            _result = result;
        }

        protected void RaiseEventWrite(byte[] data)
        {
            ProtoWriteEvent handler = OnWrite;
            if (handler != null) handler(this, data);
        }

        protected void RaiseEventError(EProtoError error)
        {
            ModuleEventHandler handler = OnError;
            // The error goes out as a ChannelError event with the enum name as its text.
            if (handler != null) handler(this, new ModuleEventArgs(ModuleEvent.ChannelError, error.ToString()));
        }

        protected void RaiseEventSend()
        {
            ModuleEventHandler handler = OnSend;
            if (handler != null) handler(this, new ModuleEventArgs());
        }

        #endregion
    }
}
