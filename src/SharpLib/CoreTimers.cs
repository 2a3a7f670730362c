using System;
using System.Collections.Generic;
using System.Threading;


namespace SharpLib
{
    /// <summary>
	/// Таймер
	/// </summary>
	public class CoreTimer : IDisposable
	{
		static int _sharedId;

		int _count_ms100;
		int _period;
		CoreTimerCallback _callback;
        object _data;
		int _id;

		/// <summary>
		/// Период
		/// </summary>
		public int Period { get { return _period; } }

		/// <summary>
		/// Счетчик
		/// </summary>
		public int Count { get { return _count_ms100 * 100; } }

		/// <summary>
		/// Запущен
		/// </summary>
		public bool IsRun { get { return (_count_ms100 > 0); } }

		/// <summary>
		/// Остановлен
		/// </summary>
		public bool IsStop { get { return !IsRun; } }

		/// <summary>
		/// Id
		/// </summary>
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
        internal CoreTimer()
            : this(null, null)
		{
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
        internal CoreTimer(CoreTimerCallback callback)
            : this(callback, null)
		{
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
        internal CoreTimer(CoreTimerCallback callback, object data)
        {
            _count_ms100 = 0;
            _period = 0;

            _callback = callback;
            _data = data;
            
			_id = Interlocked.Increment(ref _sharedId);
		}

		~CoreTimer()
		{
			Dispose();
		}

        public void Dispose()
        {
            // Only removes the timer from the tick list; the object stays usable but is never
            // ticked again.
            ServerTimer.Unregister(this);
        }

		/// <summary>
		/// Обработка таймера
		/// </summary>
		public void Tick()
		{
            if (_count_ms100 > 0)
            {
                _count_ms100--;
                if (_count_ms100 == 0)
                {
                    if (_callback != null)
                    {
                        // The callback's return value in milliseconds sets the next delay, cut
                        // down to 100 ms steps: 250 gives 2 ticks, and anything below 100 leaves
                        // the timer stopped. Without a callback the timer stops after firing once.
                        _count_ms100 = _callback(this, _data) / 100;
                    }
                }
            }
		}

        /// <summary>
        /// Запуск
        /// </summary>
        public void Start(int milliseconds)
        {
            _period = milliseconds;
            _count_ms100 = milliseconds / 100;
            // Delays under 100 ms round up to one tick, so Start with 0..99 still fires once; a
            // negative value leaves the count negative and the timer idle.
            if (_count_ms100 == 0) _count_ms100 = 1;
        }

        /// <summary>
        /// Остановка
        /// </summary>
        public void Stop()
        {
            _count_ms100 = 0;
            _period = 0;
        }

        /// <summary>
        /// Перезапуск
        /// </summary>
        public void Restart()
        {
            Start(Period);
        }
    }

    /// <summary>
	/// Таймер
	/// </summary>
	public class ServerTimer
	{
        const int PERIOD = 100;

        static List<CoreTimer> _list = new List<CoreTimer>();
        static object _lock = new object();

        static System.Threading.Timer _timer;

        static ServerTimer()
        {
            // Ticking starts at once when the class is first used and repeats every PERIOD ms on
            // pool threads.
            _timer = new System.Threading.Timer(TimerCallback, null, 0, PERIOD);
        }

        static void TimerCallback(object state)
        {
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                // Pool threads are reused and a thread's Name can be set only once, hence the null
                // check.
                System.Threading.Thread.CurrentThread.Name = "Core.Timers";
            }
            TickTimer();
        }

        static void AddTimer(CoreTimer timer)
        {
            lock (_lock)
            {
                _list.Add(timer);
            }
        }

        static void RemoveTimer(CoreTimer timer)
        {
            lock (_lock)
            {
                _list.Remove(timer);
            }
        }

		/// <summary>
		/// Обработка таймеров
		/// </summary>
        static void TickTimer()
        {
            // Callbacks run while the lock is held, so Register and Unregister from other threads
            // wait for the whole pass. The pass walks a copy, so a callback may register or
            // dispose timers on this thread.
            lock (_lock)
            {
                foreach (CoreTimer timer in _list.ToArray())
                {
                    timer.Tick();
                }
            }
        }

        public static CoreTimer Register(CoreTimerCallback callback, object data)
        {
            CoreTimer t = new CoreTimer(callback, data);
            AddTimer(t);
            return t;
        }

        public static CoreTimer Register(CoreTimerCallback callback)
        {
            return Register(callback, null);
        }

        public static CoreTimer Register()
        {
            return Register(null, null);
        }

        public static void Unregister(CoreTimer timer)
        {
            RemoveTimer(timer);
        }
	}
}
