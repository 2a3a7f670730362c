/*
 * Runs a socket channel as a polled state machine that keeps the link alive with periodic tests
 * and delivers queued event records. Callers queue events through SendEvent or SendEvents, which
 * lock the shared queue and stop the record timer. Each OnPoll first polls the channel, then,
 * while an operation is pending, waits for the channel to report ready or error before advancing
 * the current task. When idle, OnPollNone prefers sending records if the channel is open;
 * otherwise it tests or reconnects once the test period has elapsed. Init must run before polling
 * to create both timers and tag the channel, and Uninit releases them.
 */
using System.Collections.Generic;

namespace SharpLib {
	//-------------------------------------------------------------------------
	// Каналы SOCKET
	//-------------------------------------------------------------------------
	public class CPluginSocket : CPlugin {

		private ChannelSocket _ch;
		private ChannelSocketConfig _config;
		private CoreTimer _timerTest;
		private CoreTimer _timerRecord;
		/// <summary>
		/// Rolling protection code sent with each test; GetNextLevel keeps it within 0..31.
		/// </summary>
		private int _csq;

		private MirevelDeviceTyp _deviceTyp;
		/// <summary>
		/// Guards _listEvents between SendEvents, LoadSendEvents and DeleteSendEvents.
		/// </summary>
		private object _lockEvents;
		private List<MsrvRecordEvent> _listEvents;
		/// <summary>
		/// Batch chosen by LoadSendEvents and currently in flight; DeleteSendEvents removes exactly
		/// these entries after delivery, so events queued meanwhile are kept.
		/// </summary>
		private List<MsrvRecordEvent> _listEventsForSend;

		public ChannelSocketConfig Config { get { return _config; } set { _config = value; } }
		public ChannelSocket Channel { get { return _ch; } set { _ch = value; } }

		public CoreTimer TimerTest { get { return _timerTest; } }
		public CoreTimer TimerRecord { get { return _timerRecord; } set { _timerRecord = value; } }
		public int Csq { get { return _csq; } }
		// получить статус
		public bool IsConnect { get { return _ch.IsOpened; } }
		public bool IsRun { get { return _config.Enable; } }
		public MirevelDeviceTyp DeviceTyp { get { return _deviceTyp; } set { _deviceTyp = value; } }

		//---------------------------------------------------------------------
		// конструктор
		//---------------------------------------------------------------------
		public CPluginSocket() : base( ModuleTyp.PluginSocket, "PluginS", 0 ) {
			_ch = new ChannelSocket();
			_config = new ChannelSocketConfig();
			_lockEvents = new object();
			_listEvents = new List<MsrvRecordEvent>();
		}

		//---------------------------------------------------------------------
		// инициализация
		//---------------------------------------------------------------------
		public void Init() {
			base.Init();

			_ch.Init();
			_ch.Config = _config;

			// регистрация таймера
			_timerTest = ServerTimer.Register();
			// Two separate timers: one paces link tests and reconnects, the other gates record
			// sending and is stopped by SendEvents to trigger a send.
			_timerRecord = ServerTimer.Register();

			// установка тегов модуля
			_ch.ModIndex = ModIndex;
			// The same module index is pushed into the channel and both of its inner objects.
			_ch.Msrv.ModIndex = ModIndex;
			_ch.Sock.ModIndex = ModIndex;

			// сброс кода защиты
			_csq = 0;
		}

		//---------------------------------------------------------------------
		// финализация
		//---------------------------------------------------------------------
		public void Uninit() {

			// отмена регистрации таймеров
			ServerTimer.Unregister( _timerTest );
			ServerTimer.Unregister( _timerRecord );

			_ch.Uninit();
			base.Uninit();
		}

		//---------------------------------------------------------------------
		// вычислить код защиты
		//---------------------------------------------------------------------
		private int GetNextLevel() {
			// Pre-increment then wrap: starting from 0 the sequence is 1, 2, …, 31, then 0, so 0
			// is returned only after 31.
			if ( ++_csq > 31 ) {
				_csq = 0;
			}
			return _csq;
		}

		//---------------------------------------------------------------------
		// определить события для передачи
		//---------------------------------------------------------------------
		private List<MsrvRecordEvent> LoadSendEvents() {

			// макс помещается в sock буфер
			int maxForSock = _ch.GetMaxSize();
			// накопитель
			int count = 0;
			List<MsrvRecordEvent> list = new List<MsrvRecordEvent>();

			lock( _lockEvents ) {
				foreach( MsrvRecordEvent ev in _listEvents ) {
					// рассчитать новый размер
					count += ev.Buffer.Length;
					// Only a prefix of the queue is taken, stopping at the first event that would
					// overflow. With a limit of 100 and buffers of 40, 50 and 20, the sums are 40,
					// 90 and 110, so two events go. If the first event alone exceeds the limit,
					// the batch is empty.
					if ( count > maxForSock ) {
						break;
					}
					// включить в буфер
					list.Add( ev );
				}
			}
			return list;
		}

		//---------------------------------------------------------------------
		// delete
		//---------------------------------------------------------------------
		private void DeleteSendEvents() {
			lock( _lockEvents ) {
				foreach( MsrvRecordEvent ev in _listEventsForSend ) {
					_listEvents.Remove( ev );
				}
			}
		}

		//---------------------------------------------------------------------
		// ожидание завершения задачи
		//---------------------------------------------------------------------
		bool PollWait() {
			// A READY channel moves the subtask to m_Success and an ERROR moves it to m_Failed.
			// Any other state keeps m_Wait true.
			if ( m_Wait ) {
				switch( _ch.State ) {
				case EStateChannel.CHANNEL_STATE_READY:
					m_Wait = false;
					m_SubTask = m_Success;
					break;
				case EStateChannel.CHANNEL_STATE_ERROR:
					m_Wait = false;
					m_SubTask = m_Failed;
					break;
				}
			}
			return m_Wait;
		}

		// перегружен метод опроса таймера
		protected override void OnPoll() {

			// опросим объект общения
			_ch.Poll();

			// ждем завершения задачи
			if( PollWait() ) {
				// An operation is still pending, so task and subtask stay unchanged until the
				// channel reports ready or error.
				return;
			}

			switch(m_Task) {
			case EPluginTask.PLUGIN_TASK_NONE:	// ничего не делаем
				OnPollNone();
				break;
			case EPluginTask.PLUGIN_TASK_CONNECT:	// открыть канал
				OnPollConnect( m_SubTask );
				break;
			case EPluginTask.PLUGIN_TASK_TEST:	// тестирование
				OnPollTest( m_SubTask );
				break;
			case EPluginTask.PLUGIN_TASK_SEND_RECORD:	// отправка записей
				OnPollRecord( m_SubTask );
				break;
			default:
				DELETE_TASK();
				break;
			}
		}

		//---------------------------------------------------------------------
		// ничего не делаем
		//---------------------------------------------------------------------
		private void OnPollNone() {

			// есть записи в буфере
			if ( _listEvents.Count > 0 && TimerRecord.IsStop && _ch.IsOpened ) {
				// отправка записей
				ADD_TASK( EPluginTask.PLUGIN_TASK_SEND_RECORD );
				// Record sending takes priority over testing, and the return means only one task
				// is added per idle poll.
				return;
			}

			// период тестирования
			if ( _timerTest.IsStop && _config.IsEnable ){
				// Once the test period has elapsed and the config is enabled, an open channel is
				// tested and a closed one is reopened.
				if ( _ch.IsOpened ) {
					ADD_TASK( EPluginTask.PLUGIN_TASK_TEST );
				}
				else {
					ADD_TASK( EPluginTask.PLUGIN_TASK_CONNECT );
				}
				return;
			}
		}

		//---------------------------------------------------------------------
		// открыть канал
		//---------------------------------------------------------------------
		private void OnPollConnect( int subtask ) {
			switch( subtask ) {
			case 1:
				TraceInfo( "Открытие канала" );
				_ch.Open( true );
				// Through PollWait, subtask 2 follows a READY channel and 3 follows an ERROR.
				WAIT_TASK( 2, 3 );
				break;
			case 2:
				TraceInfo( "Канал открыт" );
				// Both outcomes jump to 50, which falls to the default branch to rearm the test
				// timer.
				NEXT_TASK( 50 );
				break;
			case 3:
				TraceWarn( string.Format( "Ошибка открытия. Следующая попытка через {0} сек", _config.TestPeriod ) );
				NEXT_TASK( 50 );
				break;
			default:
				// TestPeriod is in seconds, as the trace messages show, so 30 gives 30000.
				// Rearming here delays the next connect or test by one period whether opening
				// succeeded or failed.
				_timerTest.Start( _config.TestPeriod * 1000 );
				DELETE_TASK();
				break;
			}
		}

		//---------------------------------------------------------------------
		// тестирование
		//---------------------------------------------------------------------
		private void OnPollTest( int subtask ) {
			switch( subtask ) {
			case 1:
				TraceInfo( "Передача теста" );
				// Each test carries the next rolling code from GetNextLevel.
				_ch.SendTest( 0, 0, GetNextLevel() );
				WAIT_TASK( 2, 3 );
				break;
			case 2:
				TraceInfo( string.Format( "Следующий тест через {0} сек", _config.TestPeriod ) );
				_timerTest.Start( _config.TestPeriod * 1000 );
				NEXT_TASK( 50 );
				break;
			case 3:
				TraceWarn( "Нет ответа" );
				// No reply: the channel is closed and both outcomes lead to 50, ending the task.
				// The test timer is not restarted on this path.
				_ch.Close();
				WAIT_TASK( 50, 50 );
				break;
			default:
				DELETE_TASK();
				break;
			}
		}

		//---------------------------------------------------------------------
		// отправка записей
		//---------------------------------------------------------------------
		private void OnPollRecord( int subtask ) {
			switch( subtask ) {
			case 1:

				// определить записи для передачи
				_listEventsForSend = LoadSendEvents();

				// проверим кто может отправиться
				if( _listEventsForSend.Count > 0 ) {
					// логирование
					int first = _listEventsForSend[0].StiMsgId;
					int last = _listEventsForSend[_listEventsForSend.Count - 1].StiMsgId;
					TraceInfo( string.Format( "Передача событий (от {0} до {1})", first, last ) );

					// The channel gets the same list object that DeleteSendEvents later uses to
					// trim the queue.
					_ch.SendRecord( _listEventsForSend );
					WAIT_TASK( 2, 3 );
				}
				else {
					TraceInfo( "Нет событий для канала" );
					// Nothing fits in one socket buffer, so the task ends without removing
					// anything from the queue.
					NEXT_TASK( 50 );
				}
				break;
			case 2:
				TraceInfo( "События доставлены" );
				DeleteSendEvents();
				// Back to subtask 1 to load the next batch, so a long queue drains over several
				// sends.
				NEXT_TASK( 1 );
				break;
			case 3:
				TraceWarn( "События не доставлены" );
				// Undelivered events are not removed; they stay queued and are offered again once
				// the channel is reopened and the record path is chosen.
				_ch.Close();
				WAIT_TASK( 50, 50 );
				break;
			default:
				DELETE_TASK();
				break;
			}
		}

		//---------------------------------------------------------------------
		// команда запуск коммуникации
		//---------------------------------------------------------------------
		public void Start() {
				// Only sets the enable flag that IsRun reports; no channel action happens here.
				Config.Enable = true;
		}

		//---------------------------------------------------------------------
		// команда останова коммуникации
		//---------------------------------------------------------------------
		public void Stop() {
				Config.Enable = false;
		}

		//---------------------------------------------------------------------
		// SendTest()
		//---------------------------------------------------------------------
		public void SendTest() {
			// просто запустим период тестирования
			TimerTest.Stop();
		}

		//---------------------------------------------------------------------
		// SendEvents()
		//---------------------------------------------------------------------
		public void SendEvents( List<MsrvRecordEvent> events ) {
			lock( _lockEvents ) {
				// Stopping the record timer afterwards lets the next idle poll pick up the new
				// events if the channel is open.
				_listEvents.AddRange( events );
			}
			// просто запустим период отправки записей в сокет
			TimerRecord.Stop();
		}

		//---------------------------------------------------------------------
		// SendEvent()
		//---------------------------------------------------------------------
		public void SendEvent( int msgId, int razdel, MsrvEventTyp code, int data ) {
			// Wraps one event with this plugin's device type and the configured serial, then
			// queues it the same way as a batch.
			MsrvRecordEvent ev = MsrvRecordEvent.Generate( _deviceTyp, (int)_config.Serial, msgId, razdel, code, data );
			List<MsrvRecordEvent> events = new List<MsrvRecordEvent> { ev };
			SendEvents( events );
		}
	}
}
