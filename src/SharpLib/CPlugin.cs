/*
 * Base for plugins that are driven by polling: a derived class implements OnPoll, and Poll only
 * forwards to it. The protected helpers keep a current task and a sub-step counter. ADD_TASK
 * starts the counter at 1, NEXT_TASK and PREV_TASK move it, and DELETE_TASK resets it. WAIT_TASK
 * stores success and failure values and raises the wait flag.
 */
using Microsoft.Win32;

namespace SharpLib
{
	public abstract class CPlugin : ModuleBase, ICoreExecuteModule
	{
		/// <summary>
		/// Counter shared by all instances: the first plugin built gets module index 1, the second
		/// 2, and so on.
		/// </summary>
		static int _sharedId;
		
		CoreExecuteState _executeState;
		public CoreExecuteState ExecuteState
		{
			get { return _executeState; }
			set { _executeState = value; }
		}

		protected EPluginTask	m_Task;
		protected int			m_SubTask;
		protected int			m_Try;
		protected bool			m_Wait;
		protected int			m_Success;
		protected int			m_Failed;

		public CPlugin(ModuleTyp typ, string title, int index = 0) : base(typ, title, index)
		{
			m_Task		= EPluginTask.PLUGIN_TASK_NONE;
			m_SubTask	= 0;
			m_Try		= 0;
			m_Wait		= false;
			m_Success	= 0;
			m_Failed	= 0;

			ModIndex = ++_sharedId;
		}

		public void Init()
		{
			_executeState = CoreExecuteState.Active;
		}

		public void Uninit()
		{
		}

		protected void ADD_TASK(EPluginTask task)
		{
			m_Task		= task;
			m_SubTask	= 1;
		}

		protected void DELETE_TASK()
		{
			m_Task		= EPluginTask.PLUGIN_TASK_NONE;
			m_SubTask	= 0;
		}

		/// <summary>
		/// A positive subtask jumps straight to that step; zero or a negative value advances by
		/// one, so step 3 becomes 4.
		/// </summary>
		protected void NEXT_TASK(int subtask = 0)
		{
			if (subtask > 0)
				m_SubTask = subtask;
			else
				m_SubTask++;
		}

		protected void PREV_TASK(int subtask = 0)
		{
			if (subtask > 0)
				m_SubTask = subtask;
			else
				m_SubTask--;
		}

		protected void WAIT_TASK(int success, int failed)
		{
			m_Success = success;
			m_Failed = failed;
			m_Wait = true;
		}

		protected abstract void OnPoll();

		public void Poll()
		{
			OnPoll();
		}
	}
}
