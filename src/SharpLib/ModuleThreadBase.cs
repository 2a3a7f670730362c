/*
 * Runs a module's work on one background thread: StartThread creates the thread, and Execute runs
 * OnExecute (by default the callback given to the constructor), then in a finally block clears
 * IsRun and sets the Stop state however the body ends. StopThread only clears IsRun, marks Stoping
 * and signals the event so a body sleeping in WaitEvent wakes early; the body itself must notice
 * and return.
 */
using System;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Рабочий поток модуля. Тело потока: переопределенный OnExecute или переданный обработчик.
    /// Остановка только просит поток завершиться: тело проверяет IsRun или ThreadState.
    /// </summary>
    public class ModuleThreadBase
    {
        #region Private fields

        private string _name;
        private Action _callback;
        private Thread _thread;
        /// <summary>
        /// Auto-reset: one Set wakes a single WaitOne and then resets, and a Set with nobody
        /// waiting is kept until the next wait, which then returns at once.
        /// </summary>
        private AutoResetEvent _event;
        private volatile bool _isRun;
        private volatile ModuleThreadState _state;

        #endregion

        #region Properties

        public ModuleThreadState ThreadState
        {
            get { return _state; }
        }

        protected bool IsRun
        {
            get { return _isRun; }
        }

        #endregion

        #region Constructors

        public ModuleThreadBase(string name)
            : this(name, null)
        {
        }

        public ModuleThreadBase(string name, Action callback)
        {
            _name = name;
            _callback = callback;
            _event = new AutoResetEvent(false);
            _state = ModuleThreadState.Stop;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Повторный запуск работающего потока ничего не делает.
        /// </summary>
        public void StartThread()
        {
            if (_thread != null && _thread.IsAlive) return;

            _isRun = true;
            _state = ModuleThreadState.Runing;

            _thread = new Thread(Execute);
            _thread.Name = _name;
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void StopThread()
        {
            if (_thread == null || !_thread.IsAlive) return;

            _isRun = false;
            _state = ModuleThreadState.Stoping;
            _event.Set();
        }

        /// <summary>
        /// Пауза потока, прерываемая остановкой.
        /// </summary>
        protected void WaitEvent(int ms)
        {
            _event.WaitOne(ms);
        }

        protected virtual void OnExecute()
        {
            if (_callback != null) _callback();
        }

        private void Execute()
        {
            // Only Runing moves to Run, so a stop requested before the thread reached this line
            // keeps its Stoping state.
            if (_state == ModuleThreadState.Runing) _state = ModuleThreadState.Run;
            try
            {
                OnExecute();
            }
            finally
            {
                _isRun = false;
                _state = ModuleThreadState.Stop;
            }
        }

        #endregion
    }
}
