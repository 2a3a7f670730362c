/*
 * Runs one background worker that repeatedly polls registered modules. The static CoreExecute
 * class creates the single CoreExecuteInternal on first use, which hooks application exit and
 * starts its thread. Each cycle waits up to POLL_TIME milliseconds, copies the modules whose
 * ExecuteState is Active into _actions under _lock, then calls Poll on each copied module outside
 * the lock. Register and Unregister may run on any thread and touch only _modules, under the same
 * lock.
 */
using System.Collections.Generic;
using System.Windows;

namespace SharpLib
{
    internal class CoreExecuteInternal : ModuleThreadBase
    {
        //----------------------------------
        // vars
        //----------------------------------

        private const int POLL_TIME = 100;

        /// <summary>
        /// Guards _modules only; _actions is filled and read by the worker loop alone.
        /// </summary>
        private object _lock;
        private List<ICoreExecuteModule> _modules;
        private List<ICoreExecuteModule> _actions;

        //----------------------------------
        // init
        //----------------------------------

        public CoreExecuteInternal() : base("Core.Execute")
        {
            _lock = new object();
            _modules = new List<ICoreExecuteModule>();
            _actions = new List<ICoreExecuteModule>();

            // Application.Current must already exist when CoreExecute is first used, or this line
            // throws and the static constructor fails with it.
            Application.Current.Exit += OnExitApplication;

            StartThread();
        }

        ~CoreExecuteInternal()
        {
            StopThread();
        }

        private void OnExitApplication(object sender, ExitEventArgs e)
        {
            StopThread();
        }

        public void RegisterModule(ICoreExecuteModule module)
        {
            lock (_lock)
            {
                // Duplicates are ignored, so a module is polled at most once per cycle however
                // often it registers.
                int index = _modules.IndexOf(module);
                if (index == -1)
                {
                    _modules.Add(module);
                }
            }
        }

        public void UnregisterModule(ICoreExecuteModule module)
        {
            lock (_lock)
            {
                _modules.Remove(module);
            }
        }

        //----------------------------------
        // actions
        //----------------------------------

        private void DoListActions()
        {
            _actions.Clear();
            lock (_lock)
            {
                foreach (ICoreExecuteModule m in _modules)
                {
                    // ExecuteState is read again every cycle, so a module can pause or resume
                    // polling without unregistering.
                    if (m.ExecuteState == CoreExecuteState.Active)
                    {
                        _actions.Add(m);
                    }
                }
            }
        }

        private void DoActions()
        {
            // Runs outside the lock on the snapshot, so a module unregistered mid-cycle may still
            // get one more Poll, and Register or Unregister are not blocked while modules poll.
            foreach (ICoreExecuteModule m in _actions)
            {
                m.Poll();
            }
        }

        //----------------------------------
        // override
        //----------------------------------

        protected override void OnExecute()
        {
            for (; ; )
            {
                if (!IsRun)
                {
                    break;
                }

                WaitEvent(POLL_TIME);

                DoListActions();

                DoActions();
            }
        }
    }

    //----------------------------------

    public static class CoreExecute
    {
        private static CoreExecuteInternal _core;

        static CoreExecute()
        {
            _core = new CoreExecuteInternal();
        }

        public static void RegisterModule(ICoreExecuteModule module)
        {
            _core.RegisterModule(module);
        }

        public static void UnregisterModule(ICoreExecuteModule module)
        {
            _core.UnregisterModule(module);
        }
    }
}
