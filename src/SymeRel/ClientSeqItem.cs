/*
 * Holds one event of a client sequence: its start time, an optional offset, the event type and its
 * data, plus text for list columns. The XML serializer skips the TimeSpan properties and stores
 * them through the long tick properties, which rebuild the TimeSpans on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Xml.Serialization;

using SharpLib;
using SharpLib.Win;
using SharpLib.Hardware;

namespace SymeRel
{
	//= События.
	////////////////////////////////////////////////////////////////////////////////
	public class ClientSeqItem
	{
		//= Данные.
		//////////////////////////////////////////////////////////////////////////

		// Время запуска и время задержки.
		[XmlIgnore] public TimeSpan Start { get; set; }
		[XmlIgnore] public TimeSpan Duration { get; set; }

		//= Сериализуемые свойства.
		//////////////////////////////////////////////////////////////////////////

		// Тип и данные события.
		public MsrvEventTyp EventTyp { get; set; }
		public int EventData { get; set; }

		//= Сериализуемые методы.
		//////////////////////////////////////////////////////////////////////////

		// Время старта и смещение события.
		public long StartTicks { get { return Start.Ticks; } set { Start = new TimeSpan(value); } }
		/// <summary>
		/// A TimeSpan tick is 100 ns, so 10 seconds is stored as 100000000.
		/// </summary>
		public long DurationTicks { get { return Duration.Ticks; } set { Duration = new TimeSpan(value); } }

		//= Аксессоры.
		//////////////////////////////////////////////////////////////////////////

		// Время старта события.
		public string StartText { get { return Start.ToString(); } }

		// Смещение события.
		[XmlIgnore]
		public string DurationText
		{
			get
			{
				// A zero offset shows as blank; 90 seconds shows as "+00:01:30".
				if (DurationTicks == 0) return "";
				return "+" + Duration.ToString();
			}
		}

		// Типа событи.
		[XmlIgnore]
		public string EventTypText
		{
			get { return EventTyp.ToStringEx(); }
		}

		// Данные типа события.
		[XmlIgnore]
		public string EventDataText
		{
			get
			{
				switch (EventTyp)
				{
					case MsrvEventTyp.UNKNOW:
					case MsrvEventTyp.SEC_RESTART:
						return "";
					
					case MsrvEventTyp.SEC_TEST:
					case MsrvEventTyp.SEC_TEST_DIRECT:
						// For test events the data is a key, not a loop.
						return "Ключ: " + EventData;
				}
				// -1 means no loop and shows as blank. Types not listed above with data 3 show
				// "Шлейф: " followed by 3 formatted by ToStringEx.
				if (EventData != -1)
				{
					return "Шлейф: " + EventData.ToStringEx();
				}

				return "";
			}
		}

		//= Методы.
		//////////////////////////////////////////////////////////////////////////

		// Конструктор.
		public ClientSeqItem()
		{
			Start = new TimeSpan();
			Duration = new TimeSpan();
			EventTyp = MsrvEventTyp.UNKNOW;
			// UNKNOW and -1 mark an item with no event and no data yet.
			EventData = -1;
		}

		// Копирование класса.
		public void Copy(ClientSeqItem item)
		{
			// Copies values onto this instance and keeps no reference to the source item.
			Start = item.Start;
			Duration = item.Duration;
			EventTyp = item.EventTyp;
			EventData = item.EventData;
		}
	}
}
