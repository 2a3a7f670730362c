using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Windows.Media;

using SharpLib;
using SharpLib.Win;
using SharpLib.Hardware;

namespace SymeRel
{
	//= Запись прибора.
	////////////////////////////////////////////////////////////////////////////////
	public class BenchItem : ModuleNotifyBase
	{
		//= Данные.
		//////////////////////////////////////////////////////////////////////////

		// Серийный номер устройства считанный из БД.
		int _devSerial;

		// Номер объекта считанный из БД.
		int _objNumber;

		// Раздел объекта считанный из БД.
		int _objRazdel;

		// Плагин-сокет.
		CPluginSocket _plugin;

		// Подключение к серверу.
		bool _isRun;
		// Гуд сигнал подключения ПЦН.
		bool _isConnect;
		// Сигнал качества сети.
		int _csq;
		// Сообщения прибора.
		int _msgId = 0;
		/// <summary>
		/// -1 means no second of the sequence has been played yet. Each tick adds 1 before use, so
		/// the first second handled is 0.
		/// </summary>
		int _eventSeqTimer; // Для отработки модели последовательности событий.
		/// <summary>
		/// Seconds left of the random start delay. While it is above zero, a tick only counts it
		/// down and sends nothing.
		/// </summary>
		int _eventSeqTimerRand; // Для отработки модели последовательности событий.
		EventSeqModel _eventSeqModel;
		int _testPeriod; // Период отправки хеш-теста, секунды.
		/// <summary>
		/// Seconds, taken from the plugin's millisecond timer in TickTimerGui.
		/// </summary>
		int _testTimer; // Таймер отправки хеш-теста

		// Иконки состояния платы.
		ImageSource _imageStatusStop;
		ImageSource _imageStatusRun;
		ImageSource _imageStatusConnect;
		ImageSource _imageStatusDisconnect;

		//= Свойства доступа.
		//////////////////////////////////////////////////////////////////////////

		// Связь с сервером.
		public ImageSource ImageStatus { get { return IsRun ? _imageStatusRun : _imageStatusStop; } }
		// GPRS-подключение к серверу.
		public ImageSource ImageConnect { get { return IsConnect ? _imageStatusConnect : _imageStatusDisconnect; } }

		// Номер объекта считанный из БД.
		public int ObjectNumber { get { return _objNumber; } }
		// Серийный номер устройства считанный из БД.
		public int Serial { get { return _devSerial; } }
		// Раздел объекта считанный из БД.
		public int Razdel { get { return _objRazdel; } }

		// Период отправки тестов, секунды.
		public int TestPeriod { get { return _testPeriod; } set { _testPeriod = value; } }
		// Строковый период отправки тестов, секунды.
		public string TestTimerText { get { return String.Format("{0}/{1}", TestTimer, TestPeriod); } }
		// Оставшееся время до отправки теста, секунды.
		public int TestTimer { get { return _testTimer; } set { if (_testTimer != value) { _testTimer = value; OnPropertyChanged("TestTimerText"); } } }

		// Информационная строка, принятая от платы.
		public string Info { get { return "Info"; } }

		// Качество сети.
		public int Csq { get { return _csq; } set { if (_csq != value) { _csq = value; OnPropertyChanged("Csq"); } } }

		// Счетчик сообщений.
		public int MsgId { get { return _msgId; } set { _msgId = value; } }

		// Таймер сигналов на отправку последовательности событий.
		public int EventSeqTimer { get { return _eventSeqTimer; } set { if (_eventSeqTimer != value) { _eventSeqTimer = value; OnPropertyChanged("EventSeqTimerText"); OnPropertyChanged("EventSeqStageText"); } } }

		// Случайная задержка перед запуском последовательности событий.
		public int EventSeqTimerRand { get { return _eventSeqTimerRand; } set { if (_eventSeqTimerRand != value) { _eventSeqTimerRand = value; OnPropertyChanged("EventSeqTimerText"); } } }

		// Строковый таймер.
		public string EventSeqTimerText
		{
			// A pending random delay is shown instead of progress. With no delay and a timer of -1
			// the text is empty. Example: timer 75 with a 2-minute model gives
			// "00:01:15/00:02:00".
			get
			{
				string result = "";
				if (_eventSeqModel != null)
				{
					// Это задержка перед стартом?
					if (EventSeqTimerRand > 0)
					{
						// Задержка перед запуском последовательности событий.
						result = String.Format("До старта {0} сек", EventSeqTimerRand);
					}
					else if (_eventSeqTimer != -1)
					{
						// Текущее время и время всей последовательности.
						TimeSpan curr = new TimeSpan(0, 0, _eventSeqTimer);
						TimeSpan full = _eventSeqModel.TotalTime;

						// Формируем строку.
						result = String.Format("{0}/{1}", curr, full);
					}
				}
				return result;
			}
		}

		// Строковый таймер.
		public string EventSeqStageText
		{
			get
			{
				// The name stays empty during the random delay and until the first tick moves the
				// timer off -1.
				if (_eventSeqModel != null)
				{
					if (_eventSeqTimer != -1)
					{
						return _eventSeqModel.Name;
					}
				}
				return "";
			}
		}

		// Подключение к серверу.
		public bool IsRun
		{
			get { return _isRun; }
			set
			{
				// Only a real change raises the notice. The name raised is ImageStatus because the
				// table binds to the icon, not to the flag.
				if (_isRun != value)
				{
					_isRun = value;
					OnPropertyChanged("ImageStatus");
				}
			}
		}
		// Гуд сигнал подключения ПЦН.
		public bool IsConnect
		{
			get { return _isConnect; }
			set
			{
				if (_isConnect != value)
				{
					_isConnect = value;
					OnPropertyChanged("ImageConnect");
				}
			}
		}

		// Плагин-сокет.
		public CPluginSocket Plugin { get { return _plugin; } set { _plugin = value; } }

		//= Методы.
		//////////////////////////////////////////////////////////////////////////

		// Конструктор.
		// devSerial - серийный номер устройства считанный из БД.
		// objNumber - номер объекта считанный из БД.
		// objRazdel - раздел объекта считанный из БД.
		public BenchItem(int devSerial, int objNumber, int objRazdel)
		{
			_devSerial = devSerial;
			_objNumber = objNumber;
			_objRazdel = objRazdel;

			_isRun = false;
			_testPeriod = 25;   // По умолчанию 25 секунд как отработает 1 тест.
			_testTimer = 0;     // По умолчанию период отправки теста наступил.
			// -1 together with a null model means no sequence is running.
			_eventSeqTimer = -1;
			_msgId = 0;
			_eventSeqModel = null;
			_plugin = null;

			// Иконки состояния для таблицы.
			_imageStatusStop = ResourcesWpf.LoadImageSource("Source/Assets/ball_yellow.png");
			_imageStatusRun = ResourcesWpf.LoadImageSource("Source/Assets/ball_green.png");
			_imageStatusConnect = ResourcesWpf.LoadImageSource("Source/Assets/ball_green.png");
			_imageStatusDisconnect = ResourcesWpf.LoadImageSource("Source/Assets/ball_red.png");
		}

		//= Методы.
		//////////////////////////////////////////////////////////////////////////

		// Уведомление GUI которое пытается читать данные и посылать данные.
		public void TickTimerGui()
		{
			// Without a plugin the row keeps its last shown values.
			if (Plugin != null)
			{
				IsRun = Plugin.IsRun;
				IsConnect = Plugin.IsConnect;
				// Milliseconds to whole seconds, for example 12500 gives 12.
				TestTimer = Plugin.TimerTest.Count / 1000;
				TestPeriod = Plugin.Config.TestPeriod;

				// Уведомление GUI о наличии у сигнала Качества Сети (связь с GSM-операторами).
				Csq = Plugin.Csq;
			}
		}

		// Сравнение для сортировки значений в таблице.
		public int CompareTo(BenchItem x, string field)
		{
			// The field names must match the column names the sorter passes. An unknown name
			// returns 0, so those rows compare as equal. For the bool columns false sorts before
			// true.
			switch (field)
			{
				case "Status": return IsRun.CompareTo(x.IsRun);
				case "ObjectNumber": return ObjectNumber.CompareTo(x.ObjectNumber);
				case "Serial": return Serial.CompareTo(x.Serial);
				case "Razdel": return Razdel.CompareTo(x.Razdel);
				case "Pcn": return IsConnect.CompareTo(x.IsConnect);
				case "Csq": return Csq.CompareTo(x.Csq);
				case "TestTimer": return TestTimer.CompareTo(x.TestTimer);
			}
			return 0;
		}

		// Обработчик таймера отработки событий последовательности.
		public void TickTimerSeq()
		{
			// Работа не происходит этим потоком а запускается в диспетчере конфигурации из потока GUI,
			// поэтому нельзя запускать рабочие процессы, которые должны работать циклически непрерывно,
			// эти процессы можно только инициализировать.
			if (_eventSeqModel != null)
			{
				// Нужно выждать случайное время для начала последовательности?
				if (EventSeqTimerRand > 0)
				{
					// With a delay of N the sequence stays idle for N-1 ticks and plays its second
					// 0 on the Nth tick.
					if (--EventSeqTimerRand > 0)
						return;
				}

				// Вычисляем, какие и в каком количестве события должны быть выданы в этой секунде.
				int timer = EventSeqTimer + 1;
				// Several events may fall in the same second, and all of them are sent at once.
				List<EventSeqItem> items = _eventSeqModel.GetCurrentItem(timer);
				if (items.Count > 0)
				{
					SendEvents(items);
				}

				// Если это был последний тик, то очищаем ссылку.
				if (timer >= _eventSeqModel.TotalTime.TotalSeconds)
				{
					if (_eventSeqModel.Repeat)
					{
						// isFirst is false, so a repeat starts at once with no new random delay.
						StartEventSeq(_eventSeqModel, false);
					}
					else
					{
						StopEventSeq();
					}
				}
				else
				{
					EventSeqTimer = timer;
				}
			}
		}

		// Тестирование последовательности событий.
		public void StartEventSeq(EventSeqModel model, bool isFirst)
		{
			// Это первый запуск и задана случайная задержка?
			if (isFirst == true && model.IsRandom == true)
			{
				// Назначем задержку в интервале 0...59 секунд.
				EventSeqTimerRand = Rand.GetInt(60);
			}
			else
			{
				// Без случайной задержки - и без остатка задержки прежней последовательности.
				EventSeqTimerRand = 0;
			}

			// С чего нужно начать последовательность.
			_eventSeqModel = model;
			// Starting over a running sequence replaces the model and restarts it from second 0.
			EventSeqTimer = -1; // В тике будет произведено инкрементирование.
		}
		public void StopEventSeq()
		{
			EventSeqTimerRand = 0;
			EventSeqTimer = -1;
			_eventSeqModel = null;
		}

		// Тестирование последовательности событий.
		public void SendEvent(MsrvEventTyp code, int data)
		{
			// Отправляем в порт.
			Plugin.SendEvent(++MsgId, Razdel, code, data);
		}
		public void SendEvents(List<EventSeqItem> list)
		{
			List<MsrvRecord> events = new List<MsrvRecord>();
			foreach (EventSeqItem item in list)
			{
				// UNKNOW items send nothing and use no message id.
				if (item.EventTyp != MsrvEventTyp.UNKNOW)
				{
					SendEvent(item.EventTyp, item.EventData);
				}
			}
		}
	}
}
