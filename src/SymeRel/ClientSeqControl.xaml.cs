using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using SharpLib;
using SharpLib.Win;
using SharpLib.Hardware;

using DraviLor;
using DraviLor.Models;
using DraviLor.Communication;

namespace SymeRel
{
	// Вкладка автоматического тестирования.
	public partial class ClientSeqControl : UserControl
	{
		//= Данные.
		//////////////////////////////////////////////////////////////////////////

		// Для разделов.
		public ObservableCollection<ClientSeqModel> _models;         // Все разделы (для операций).
		public ObservableCollection<ClientSeqModel> _modelsAutoTest; // Контрольные разделы (для отслеживания событий о раздетых датчиках вскрытия).

		// Связь с сервером.
		public InteractionDraviLor _fenlevelService;

		//= Свойства.
		//////////////////////////////////////////////////////////////////////////

		public ObservableCollection<ClientSeqModel> Models { get { return _models; } set { _models = value; } }

		//= Методы.
		//////////////////////////////////////////////////////////////////////////

		// Конструктор.
		public ClientSeqControl()
		{
			InitializeComponent();
		}

		//= Инициализация вкладки "Авто-тестирование".
		//////////////////////////////////////////////////////////////////////////

		// Инициализация вкладки.
		public void Init()
		{
			// Получаем данные для заполнения вкладки.
			_models = Program.Config.BenchClientSeq;

			// OnEventDraviLorSimple walks this collection, so it must exist before the handlers are
			// attached.
			_modelsAutoTest = new ObservableCollection<ClientSeqModel>();

			// Инициализируем вкладку.
			this.PART_listClientSeq.ContextMenu = new ClientSeqContextMenu(this, this.PART_listClientSeq);

			// Извлекаем данные для заполнения вкладки
			this.PART_listClientSeq.ItemsSource = _models;

			// Инициализируем связь с сервером.
			_fenlevelService = new InteractionDraviLor();

			// Получаем имя файла.
			string[] files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MS_ServerClientLib*.dll");
			if (files.Length == 0)
			{
				MessageBox.Show("Файл клиентской библиотеки не обнаружен.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			string exception = "";
			// On failure the reason comes back through the ref string, and the event handlers are
			// not attached.
			if (_fenlevelService.InitInteractionDraviLor(files[0], ref exception) == false)
			{
				MessageBox.Show(exception, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			_fenlevelService.EventDraviLor += OnEventDraviLor;
			_fenlevelService.EventDraviLorSimple += OnEventDraviLorSimple;
		}
		private void Save()
		{
			// The whole collection is written back and saved after every add, edit or delete.
			Program.Config.BenchClientSeq = _models;
			Program.SaveConfig();
		}

		//= Взаимодействие с пользователем.
		//////////////////////////////////////////////////////////////////////////

		// Добавить.
		public void Add()
		{
			WindowClientSeq window = new WindowClientSeq();
			// ShowDialog returns bool?, and only an explicit true counts. A result of false or
			// null discards the dialog.
			bool success = window.ShowDialog() == true;
			if (success)
			{
				ClientSeqModel model = window.Model;
				_models.Add(model);
				Save();
			}
		}

		// Редактировать.
		public void Edit(ClientSeqModel model)
		{
			WindowClientSeq window = new WindowClientSeq();
			window.Model = model;
			bool success = window.ShowDialog() == true;
			if (success)
			{
				model = window.Model;
				// The collection itself does not change here, so the list is redrawn explicitly to
				// show the new field values.
				this.PART_listClientSeq.Refresh();
				Save();
			}
		}

		// Удалить.
		public void Delete(ClientSeqModel model)
		{
			_models.Remove(model);
			Save();
		}

		// Клиент. Запустить.
		public void CliRun(ClientSeqModel model)
		{
			model.GroupStart = (int)Program.Config.StartNumberOfGroups;
			model.ObjectStart = (int)Program.Config.StartNumberOfObjects;
			model.DeviceStart = (int)Program.Config.StartNumberOfDevices;
			model.StartThr(_fenlevelService, null);
		}

		// Клиент. Остановить.
		public void CliStop(ClientSeqModel model)
		{
			model.StopThr();
		}

		// Обработка событий клиентской библиотеки, только пришедшие, вкладка "Авто-Тестирования" не обрабатывает.
		private void OnEventDraviLor(int hClient, int code, byte[] info)
		{
			// Any exception is caught and logged, so a malformed event does not leave this
			// handler.
			try
			{
				// Разбираем XML команду.
				string exception = "";
				XmlDocument doc = _fenlevelService.CreateXml(info, ref exception);
				// Schedule events are accepted even when their XML does not parse. Every other
				// code with a null document is logged and dropped, which is why the cases below
				// still check for null.
				if (code != (int)EClientLibEvent.CLIENT_LIB_EVENT_RECEIVER_OBJECT_SHEDULE && code != (int)EClientLibEvent.CLIENT_LIB_EVENT_RECEIVER_CAMERA_SHEDULE)
				{
					if (doc == null)
					{
						_fenlevelService.FenlevelTraceError("Ошибка разбора xml основного события сервера: " + exception + ", клиент id " + hClient + ", код события " + code);
						return;
					}
				}

				// Обрабатываем её.
				switch ((EClientLibEvent)code)
				{
				//= Операции с объектами.
				//////////////////////////////////////////////////////////////////

				// Создание объекта на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_CREATE_OBJECT:
				{
					if (doc != null)
					{
						MyObject mo = new MyObject(doc);
					}
				}break;

				// Удаление объекта на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_REMOVE_OBJECT:
				{
					if (doc != null)
					{
						MyObject mo = new MyObject(doc);
					}
				}break;

				// Изменение объекта на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_SET_OBJECT:
				{
					if (doc != null)
					{
						MyObject mo = new MyObject(doc);
					}
				}break;

				// Перемещение платы в другую группу.
				case EClientLibEvent.CLIENT_LIB_EVENT_CHANGE_OBJECT_GROUP:
				{
					if (doc != null)
					{
						MyObject mo = new MyObject(doc);
					}
				}break;

				//= Операции с группами.
				//////////////////////////////////////////////////////////////////

				// создание группы на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_CREATE_OBJECT_GROUP:
				{
					if (doc != null)
					{
						Group g = new Group(doc);
					}
				}break;

				// Удаление группы на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_REMOVE_OBJECT_GROUP:
				{
					if (doc != null)
					{
						Group g = new Group(doc);
					}
				}break;

				// Изменение группы на сервере.
				case EClientLibEvent.CLIENT_LIB_EVENT_SET_OBJECT_GROUP:
				{
					if (doc != null)
					{
						Group g = new Group(doc);
					}
				}break;

				
				//= Обработка событий системного характера библиотеки.
				//////////////////////////////////////////////////////////////////

				// Установлена связь с сервером.
				case EClientLibEvent.CLIENT_LIB_EVENT_SERVER_ONLINE:
				{
					_fenlevelService.FenlevelTraceDebug("Клиент id " + hClient + ", Событие восстановления связи с сервером");
				}break;
				
				// Потеря связи с сервером.
				case EClientLibEvent.CLIENT_LIB_EVENT_SERVER_OFFLINE:
				{
					_fenlevelService.FenlevelTraceDebug("Клиент id " + hClient + ", Событие потери связи с сервером");
				}break;

				// Не поддерживаемое событие.
				default:
				{
					_fenlevelService.FenlevelTraceError("Не поддерживаемое событие сервера: " + code.ToString() + ", клиент id " + hClient);
				}break;
				}
			}
			catch (Exception ex)
			{
				// Разбор полетов.
				_fenlevelService.FenlevelTraceError("Исключение при разборе основного события сервера: " + code + ", клиент id " + hClient + " " + ex.Message);
			}
		}

		// Обработка событий клиентской библиотеки.
		private void OnEventDraviLorSimple(int hClient, List<EventObj> list)
		{
			// Объработка списка событий простого формата.
			foreach (EventObj info in list)
			{
				// Наше?
				if (info.Type == (int)MsrvEventTyp.SEC_GUARD && info.SubType == (int)MsrvEventSec.TAMPER_ALARM)
				{
					// Любой из контрольных разделов?
					foreach (ClientSeqModel model in _modelsAutoTest)
					{
						// Интересующий нас клиент? 
						if (model.FenlevelCliId == hClient)
						{
							// Событие.
							model.EvCountTamperFault++;
							// Only the first model with the matching client id is counted.
							break;
						}
					}
				}
				else if (info.Type == (int)MsrvEventTyp.SEC_GUARD && info.SubType == (int)MsrvEventSec.TAMPER_NORM)
				{
					// Любой из контрольных разделов?
					foreach (ClientSeqModel model in _modelsAutoTest)
					{
						// Интересующий нас клиент? 
						if (model.FenlevelCliId == hClient)
						{
							// Событие.
							model.EvCountTamperNorm++;
							break;
						}
					}
				}
				else
				{
					// Every other event is only traced.
					_fenlevelService.FenlevelTraceDebug("Клиент id " + hClient + ", Событие тип " + info.Type + ", подтип " + info.SubType);
				}
			}
		}

		//= Очистка.
		//////////////////////////////////////////////////////////////////////////

		// Закрытие формы.
		public void OnClose()
		{
			// Прерываем все потоки.
			foreach (ClientSeqModel model in _models)
			{
				// Every model is stopped, whether or not its thread was started.
				model.StopThr();
			}
		}
	}
}
