/*
 * Runs a channel as a polled state machine: a derived class implements OnPoll and branches on the
 * current task and its subtask step, and the owner must call Poll repeatedly for any task to
 * advance. Public calls such as Open and Close only queue a task; the work happens in later polls.
 * ADD_CALLBACK_TASK runs a child task, and DELETE_TASK then resumes the parent at a chosen success
 * or failure step, so tasks can be composed. A small position table per network index lets derived
 * classes rotate between alternate destinations.
 */
namespace SharpLib
{
    public abstract class Channel : ModuleBase, ICoreExecuteModule
    {
        #region Static

        /// <summary>
        /// Size of the position table; NextPos wraps with a bit mask, so this must stay a power of
        /// two.
        /// </summary>
        private const int POS_COUNT = 2;

        /// <summary>
        /// Shared by all channels; each constructor increments it first, so the first channel gets
        /// ModIndex 1 and the second gets 2.
        /// </summary>
        private static int _sharedId;

        #endregion

        #region Private fields

        /// <summary>
        /// READY when idle or finished cleanly, BUSY while a task runs, ERROR after a top-level
        /// task ends with an error code.
        /// </summary>
        private EStateChannel m_State;

        private EErrorChannel m_Error;

        private ETaskChannel m_Task;

        private int m_SubTask;

        /// <summary>
        /// Single return slot for ADD_CALLBACK_TASK: the parent task, plus the subtask numbers to
        /// resume at on success or failure. Starting a second callback before the first returns
        /// overwrites it.
        /// </summary>
        private ETaskChannel m_BackTask;

        private int m_BackSuccess;

        private int m_BackFailed;

        private int m_Success;

        private int m_Failed;

        /// <summary>
        /// Current destination index per network, 0 or 1; any other net value throws
        /// IndexOutOfRangeException in SetPos and GetPos. Reset leaves it untouched, so the chosen
        /// destination survives Init and Uninit.
        /// </summary>
        private int[] m_Pos;

        CoreExecuteState _executeState;

        #endregion
        #region Protected fields

        protected bool m_Wait;

        #endregion

        #region Public properties

        public abstract bool IsOpened { get; }

        #endregion

        #region Events

        protected abstract void OnPoll(ETaskChannel task, int subtask);

        protected abstract bool CheckPos(int net, int pos);
        protected abstract bool CheckFlag(int net);

        #endregion

        #region Constructors

        public Channel(ModuleTyp typ, string title, int index) : base(typ, title, index)
        {
            m_State = EStateChannel.CHANNEL_STATE_READY;
            m_Error = EErrorChannel.CODE_CHANNEL_ERR_NONE;
            m_Task = ETaskChannel.CHANNEL_TASK_NONE;
            m_SubTask = 0;
            m_BackTask = ETaskChannel.CHANNEL_TASK_NONE;
            m_BackSuccess = 0;
            m_BackFailed = 0;
            m_Wait = false;

            m_Success = 0;
            m_Failed = 0;

            m_Pos = new int[POS_COUNT];

            ModIndex = ++_sharedId;
        }

        #endregion


        #region Public properties

        public EStateChannel State
        {
            get { return m_State; }
        }

        public ETaskChannel Task
        {
            get { return m_Task; }
        }

        public EErrorChannel Error
        {
            get { return m_Error; }
        }

        public bool IsClosed
        {
            get { return !IsOpened; }
        }

        public CoreExecuteState ExecuteState
        {
            get
            {
                return _executeState;
            }
            set
            {
                _executeState = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Init and Uninit both return the task state to an idle READY with no error.
        /// </summary>
        public void Init()
        {
            Reset();
        }

        public void Uninit()
        {
            Reset();
        }

        #endregion

        #region Private methods

        private void Reset()
        {
            m_State = EStateChannel.CHANNEL_STATE_READY;
            m_Error = EErrorChannel.CODE_CHANNEL_ERR_NONE;
            m_Task = ETaskChannel.CHANNEL_TASK_NONE;
            m_SubTask = 0;
            m_BackTask = ETaskChannel.CHANNEL_TASK_NONE;
            m_BackSuccess = 0;
            m_BackFailed = 0;
            m_Wait = false;

            m_Success = 0;
            m_Failed = 0;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Replaces whatever task was running, clears the error and starts at subtask 1, the entry
        /// step every OnPoll handler expects. The callback slot is left as it is.
        /// </summary>
        protected void ADD_TASK(ETaskChannel task)
        {
            m_State = EStateChannel.CHANNEL_STATE_BUSY;
            m_Error = EErrorChannel.CODE_CHANNEL_ERR_NONE;
            m_Task = task;
            m_SubTask = 1;
            m_Wait = false;
        }

        /// <summary>
        /// Remembers the running task as the one to resume, then starts the child. Example: a
        /// parent at subtask 1 calls this with (child, 2, 50); when the child calls DELETE_TASK
        /// with no error the parent continues at 2, otherwise at 50.
        /// </summary>
        protected void ADD_CALLBACK_TASK(ETaskChannel task, int success, int failed)
        {
            m_BackTask = m_Task;
            m_BackSuccess = success;
            m_BackFailed = failed;

            ADD_TASK(task);
        }

        protected void SET_CALLBACK_TASK(ETaskChannel task, int success, int failed)
        {
            m_BackTask = task;
            m_BackSuccess = success;
            m_BackFailed = failed;
        }

        /// <summary>
        /// With no callback pending the channel settles to READY or ERROR. With one, the parent
        /// becomes current again at the success or failure step, State stays BUSY and the slot is
        /// cleared. Either way the code stays in Error until the next ADD_TASK or DELETE_TASK.
        /// </summary>
        protected void DELETE_TASK(EErrorChannel error = EErrorChannel.CODE_CHANNEL_ERR_NONE)
        {
            m_Task = ETaskChannel.CHANNEL_TASK_NONE;
            m_SubTask = 0;
            m_Error = error;

            if (m_BackTask == ETaskChannel.CHANNEL_TASK_NONE)
            {
                if (error == EErrorChannel.CODE_CHANNEL_ERR_NONE)
                {
                    m_State = EStateChannel.CHANNEL_STATE_READY;
                }
                else
                {
                    m_State = EStateChannel.CHANNEL_STATE_ERROR;
                }
            }
            else
            {
                if (error == EErrorChannel.CODE_CHANNEL_ERR_NONE)
                {
                    m_SubTask = m_BackSuccess;
                }
                else
                {
                    m_SubTask = m_BackFailed;
                }
                m_Task = m_BackTask;

                m_BackTask = ETaskChannel.CHANNEL_TASK_NONE;
                m_BackSuccess = 0;
                m_BackFailed = 0;
            }
        }

        /// <summary>
        /// A positive argument jumps to that step; zero or a negative value advances by one, e.g.
        /// from 1 to 2.
        /// </summary>
        protected void NEXT_TASK(int subtask = 0)
        {
            if (subtask > 0)
            {
                m_SubTask = subtask;
            }
            else
            {
                m_SubTask++;
            }
        }

        protected void WAIT_TASK(int success, int failed, bool wait)
        {
            m_Wait = wait;
            m_Success = success;
            m_Failed = failed;
        }

        protected void SetPos(int net, int pos)
        {
            m_Pos[net] = pos;
        }

        protected int GetPos(int net)
        {
            return m_Pos[net];
        }

        /// <summary>
        /// Moves only if CheckPos accepts the candidate, and reports whether it moved. With two
        /// positions, (pos + 1) &amp; 1 turns 0 into 1 and 1 into 0. SMS channels never move.
        /// </summary>
        protected bool NextPos(int net)
        {
            if (ModTyp == ModuleTyp.ChannelSms)
                return false;

            int pos = GetPos(net);
            bool result = false;

            pos = ((pos + 1) & (POS_COUNT - 1));

            if (CheckPos(net, pos))
            {
                SetPos(net, pos);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Stops at the first network whose flag passes, so CheckFlag(1) runs only when
        /// CheckFlag(0) fails.
        /// </summary>
        protected bool CheckAll()
        {
            if (CheckFlag(0))
            {
                return true;
            }
            if (CheckFlag(1))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Public methods

        public void Open(bool outgoing = true)
        {
            TraceInfo("Открытие канала");

            if (outgoing)
            {
                ADD_TASK(ETaskChannel.CHANNEL_TASK_OPEN_OUT);
            }
            else
            {
                ADD_TASK(ETaskChannel.CHANNEL_TASK_OPEN_IN);
            }
        }

        public void Close()
        {
            TraceInfo("Закрытие канала");

            ADD_TASK(ETaskChannel.CHANNEL_TASK_CLOSE);
        }

        /// <summary>
        /// Hands the current task and step to the derived class; when idle these are
        /// CHANNEL_TASK_NONE and 0.
        /// </summary>
        public void Poll()
        {
            OnPoll(m_Task, m_SubTask);
        }
        
        #endregion
    }
}
