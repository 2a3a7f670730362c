/*
 * Builds the right-click menu for the bench table and turns each click into one call on the owning
 * BenchControl. The constructor builds the fixed items once. The sequences submenu is cleared and
 * refilled from the owner on every Opened event. Values travel in Tag: the start leaves hold a
 * period in seconds and their parent network item holds the client id. Alarm and fire leaves hold
 * loop numbers 1 to 8, and sequence items hold their EventSeqModel.
 */
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;

using SharpLib;
using SharpLib.Win;
using SharpLib.Hardware;

namespace SymeRel
{
	//= Контекстное меню платы.
	////////////////////////////////////////////////////////////////////////////////
	public class BenchContextMenu : ContextMenuBase
	{
		//= Данные.
		//////////////////////////////////////////////////////////////////////////

		private BenchControl _owner;
		/// <summary>
		/// Kept as a field so the Opened handler can clear and refill it; the constructor adds it
		/// empty.
		/// </summary>
		private MenuItemBase _itemEventSeq; // Тестовые последовательности

		//= Методы.
		//////////////////////////////////////////////////////////////////////////

		// Конструктор.
		public BenchContextMenu(BenchControl owner) : base()
		{
			// Every handler below forwards to this owner, so it must be set before any click can
			// arrive.
			_owner = owner;

			// The sequence list can change between openings, so it is read again on each open.
			this.Opened += BenchContextMenuOpened;

			MenuItemBase startNetworks = new MenuItemBase("Запустить");
			{
				// The third argument becomes the item's Tag; itemStart_Click reads it back through
				// the clicked leaf's Parent. GRPS 1 and GRPS 2 both end up starting client Gsm_1
				// and differ only in network.
				MenuItemBase gsm1 = new MenuItemBase("GRPS 1", null, MsrvConfigIdClient.Gsm_1);
				MenuItemBase gsm2 = new MenuItemBase("GRPS 2", null, MsrvConfigIdClient.Gsm_2);
				MenuItemBase eth1 = new MenuItemBase("ETH", null, MsrvConfigIdClient.Ethernet);

				// Периоды тестов для каждой сети.
				int[] periods = { 10, 25, 60 };
				// Each network gets three leaves, for 10, 25 and 60 seconds, so nine start items
				// in all.
				foreach (MenuItem network in new MenuItem[] { gsm1, gsm2, eth1 })
				{
					foreach (int period in periods)
					{
						MenuItem item = new MenuItem();
						item.Header = "Тест " + period + " секунд";
						item.Click += itemStart_Click;
						// Boxed int that itemStart_Click unboxes with (int); storing another type
						// there makes the click throw.
						item.Tag = period;
						// Adding the leaf here makes the network item its Parent, which
						// itemStart_Click depends on.
						network.Items.Add(item);
					}
				}

				startNetworks.Items.Add(gsm1);
				startNetworks.Items.Add(gsm2);
				startNetworks.Items.Add(eth1);
			}

			MenuItemBase stop = new MenuItemBase("Остановить", itemStop_Click);
			MenuItemBase stopAll = new MenuItemBase("Остановить все", itemStopAll_Click);

			MenuItemBase selectAll = new MenuItemBase("Выделить все", itemSelectAll_Click);

			MenuItemBase test = new MenuItemBase("Тест", itemTest_Click);

			MenuItemBase guardOn = new MenuItemBase("Поставить на охрану", itemGuardOn_Click);
			MenuItemBase guardOff = new MenuItemBase("Снять с охраны", itemGuardOff_Click);

			MenuItemBase restart = new MenuItemBase("Рестарт", itemRestart_Click);

			MenuItemBase alarm = new MenuItemBase("Тревога");
			{
				for (int i = 0; i < 8; i++)
				{
					MenuItem item = new MenuItem();
					// Loop numbers start at 1: for i = 0 the header is "Шлейф 1" and the handler
					// sends zone 1.
					item.Tag = i + 1;
					item.Header = "Шлейф " + (i + 1);
					item.Click += itemAlarm_Click;
					alarm.Items.Add(item);
				}
			}
			// Plain MenuItem built the same way as the alarm submenu, but its leaves call SendFire
			// instead of SendAlarm.
			MenuItem fire = new MenuItem();
			{
				fire.Header = "Пожар";
				for (int i = 0; i < 8; i++)
				{
					MenuItem item = new MenuItem();
					item.Tag = i + 1;
					item.Header = "Шлейф " + (i + 1);
					item.Click += itemFire_Click;
					fire.Items.Add(item);
				}
			}

			MenuItemBase tamper = new MenuItemBase("Тампер");
			{
				MenuItemBase tamperAlarmTest = new MenuItemBase("Тревога", itemTamperAlarm_Click);
				MenuItemBase tamperAlarmReset = new MenuItemBase("Норма", itemTamperNorm_Click);
				tamper.Add(tamperAlarmTest);
				tamper.Add(tamperAlarmReset);
			}

			MenuItem setEvent = new MenuItem();
			{
				setEvent.Header = "События";
				setEvent.Click += itemEvent_Click;
			}

			// Тестирующие объединения последовательность событий.
			_itemEventSeq = new MenuItemBase("Последовательности");

			// Для колонки отображения платы размещаем в ее меню.
			this.Add(startNetworks);
			this.Add(stop);
			this.Add(stopAll);
			this.Add(selectAll);
			this.AddSeparator();
			this.Add(test);
			this.AddSeparator();
			// Тестирующие объединения последовательность событий.
			this.Add(_itemEventSeq);
			this.AddSeparator();
			this.Add(guardOn);
			this.Add(guardOff);
			this.Add(alarm);
			this.Add(fire);
			this.Add(restart);
			this.Add(tamper);
			this.AddSeparator();
			this.Add(setEvent);
		}

		// Событие на открытие меню платы.
		private void BenchContextMenuOpened(object sender, RoutedEventArgs e)
		{
			// Чистим подменю перед заполнением.
			_itemEventSeq.Items.Clear();

			// Получаем список объединений последовательностей.
			ObservableCollection<EventSeqModel> eventSeqModel = _owner.GetEventSeqModels();
			// With no sequences the submenu stays empty, with no stop items and no separator.
			if (eventSeqModel.Count > 0)
			{
				MenuItemBase stop = new MenuItemBase("Остановить", itemStopModel_Click);
				MenuItemBase stopAll = new MenuItemBase("Остановить все", itemStopModelAll_Click);
				_itemEventSeq.Add(stop);
				_itemEventSeq.Add(stopAll);
				_itemEventSeq.AddSeparator();
				foreach (EventSeqModel item in eventSeqModel)
				{
					// The model goes into Tag, where itemStartModel_Click reads it back.
					MenuItemBase submenu = new MenuItemBase(item.Name, itemStartModel_Click, item);
					_itemEventSeq.Add(submenu);
				}
			}
		}

		// Объединения события (элементы подменю таблицы событий).
		private void itemStartModel_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;

			// The "as" cast yields null for any other Tag, and the click then does nothing.
			EventSeqModel model = menu.Tag as EventSeqModel;
			if (model != null)
			{
				_owner.StartEventSeq(model);
			}
		}
		private void itemStopModel_Click(object sender, RoutedEventArgs e)
		{
			_owner.StopEventSeq();
		}
		private void itemStopModelAll_Click(object sender, RoutedEventArgs e)
		{
			_owner.StopEventSeqAll();
		}

		// Обработчик нажатия одной из кнопок контекстного меню.
		private void itemStart_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menu = sender as MenuItem;
			int timeOut = (int)menu.Tag;

			MenuItem submenu = menu.Parent as MenuItem;
			// Example: GRPS 2 gives client Gsm_2, which is remapped to Gsm_1 with Network_2. ETH
			// keeps Ethernet with Unknow.
			MsrvConfigIdClient client = (MsrvConfigIdClient)submenu.Tag;
			MsrvConfigIdNetwork reason = MsrvConfigIdNetwork.Unknow;

			if (client == MsrvConfigIdClient.Gsm_1)
			{
				reason = MsrvConfigIdNetwork.Network_1;
			}
			else if (client == MsrvConfigIdClient.Gsm_2)
			{
				client = MsrvConfigIdClient.Gsm_1;
				reason = MsrvConfigIdNetwork.Network_2;
			}
			else
			{
				reason = MsrvConfigIdNetwork.Unknow;
			}

			_owner.Start(timeOut, client, reason);
		}
		private void itemStop_Click(object sender, RoutedEventArgs e)
		{
			_owner.Stop();
		}
		private void itemStopAll_Click(object sender, RoutedEventArgs e)
		{
			_owner.StopAll();
		}
		private void itemSelectAll_Click(object sender, RoutedEventArgs e)
		{
			_owner.SelectAll();
		}
		private void itemTest_Click(object sender, RoutedEventArgs e)
		{
			_owner.SendTest();
		}
		private void itemGuardOn_Click(object sender, RoutedEventArgs e)
		{
			_owner.SendGuardOn();
		}
		private void itemGuardOff_Click(object sender, RoutedEventArgs e)
		{
			_owner.SendGuardOff();
		}
		private void itemAlarm_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			// Zone is the 1 to 8 loop number set in the constructor.
			int zone = (int)item.Tag;
			_owner.SendAlarm(zone);
		}
		private void itemFire_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			int zone = (int)item.Tag;
			_owner.SendFire(zone);
		}
		private void itemRestart_Click(object sender, RoutedEventArgs e)
		{
			_owner.SendRestart();
		}
		private void itemTamperAlarm_Click(object sender, RoutedEventArgs e)
		{
			// true raises the tamper alarm; the Норма item passes false.
			_owner.SendTamper(true);
		}
		private void itemTamperNorm_Click(object sender, RoutedEventArgs e)
		{
			_owner.SendTamper(false);
		}
		private void itemEvent_Click(object sender, RoutedEventArgs e)
		{
			// Событие и его данные выбираются как в последовательностях; пауза ничего не передает.
			WindowEventSeqItem window = new WindowEventSeqItem();
			// ShowDialog returns bool?, so a cancel or closed window (false or null) sends
			// nothing.
			if (window.ShowDialog() == true && window.EventTyp != MsrvEventTyp.UNKNOW)
			{
				_owner.SendEvent(window.EventTyp, window.EventData);
			}
		}
	}
}
