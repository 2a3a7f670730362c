/*
 * Event record made of a packed time stamp, source fields (StiId, StiRazdel, StiMsgId), device
 * fields and a 12-byte MsrvAtomicEvent. They are packed in a fixed order of 1 + 4 + 4 + 1 + 2 + 4
 * + 1 + 1 + 12 = 30 bytes. GetBuffer and SetBuffer walk the fields in the same order, with
 * multi-byte integers little-endian. Generate builds a complete record for one device, with the
 * current time and one event code.
 */
using System;

namespace SharpLib
{
	public class MsrvRecordEvent : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. базовый класс MsrvRecord
		TimePacked _timeStamp;
		UInt32 _stiId;
		byte _stiRazdel;
		UInt16 _stiMsgId;
		UInt32 _devId;
		byte _devAdr;
		MirevelDeviceTyp _devTyp;

		MsrvAtomicEvent _event;                     // 12-байтовая атомарная структура события

		// -------------------------------------------------------------------------
		// Свойства
		// -------------------------------------------------------------------------
		public TimePacked TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		public uint StiId
		{
			get { return _stiId; }
			set { _stiId = value; }
		}
		public byte StiRazdel
		{
			get { return _stiRazdel; }
			set { _stiRazdel = value; }
		}
		public ushort StiMsgId
		{
			get { return _stiMsgId; }
			set { _stiMsgId = value; }
		}
		public uint DevId
		{
			get { return _devId; }
			set { _devId = value; }
		}
		public byte DevAdr
		{
			get { return _devAdr; }
			set { _devAdr = value; }
		}
		public MirevelDeviceTyp DevTyp
		{
			get { return _devTyp; }
			set { _devTyp = value; }
		}
		public MsrvAtomicEvent Event
		{
			get { return _event; }
			set { _event = value; }
		}

		// --------------------------------------------------------------------
		// Конструктор
		// --------------------------------------------------------------------
		public MsrvRecordEvent()
			: base(MsrvRecordTyp.Event)
		{
			// Both sub-objects are created here because SetBuffer writes into them instead of
			// replacing them.
			_event = new MsrvAtomicEvent();
			_timeStamp = new TimePacked(0);
		}

		// -------------------------------------------------------------------------
		// Методы преобразования (запись - чтение), т.е. упаковка - распаковка
		// -------------------------------------------------------------------------
		protected override byte[] GetBuffer()
		{
			ByteList buf = new ByteList();
			buf.AddByte8((byte)Typ);
			buf.AddByte32(TimeStamp.Data32, Endianess.Little);
			buf.AddByte32(StiId, Endianess.Little);
			buf.AddByte8(StiRazdel);
			buf.AddByte16(StiMsgId, Endianess.Little);
			buf.AddByte32(DevId, Endianess.Little);
			buf.AddByte8(DevAdr);
			// The device type is narrowed to one byte, so only enum values 0 to 255 survive the
			// round trip; higher values keep only their low byte.
			buf.AddByte8((byte)DevTyp);
			buf.AddBuffer(Event.Buffer);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			StiId = buf.GetByte32(Endianess.Little);
			StiRazdel = buf.GetByte8();
			StiMsgId = buf.GetByte16(Endianess.Little);
			DevId = buf.GetByte32(Endianess.Little);
			DevAdr = buf.GetByte8();
			DevTyp = (MirevelDeviceTyp)buf.GetByte8();
			// Reads exactly the 12 bytes of the atomic event and hands them to its Buffer setter.
			Event.Buffer = buf.GetBuffer(MsrvAtomicEvent.TOTAL_SIZE);
		}

		// ---------------------------------------------------------------------
		// Сгенерировать событие
		// ---------------------------------------------------------------------
		public static MsrvRecordEvent Generate(MirevelDeviceTyp typ, int serial,
			int msgId, int razdel, MsrvEventTyp code, int data = -1)
		{
			// The serial fills both StiId and DevId, and the device address is 0. msgId and razdel
			// are cast down without a check, so msgId 70000 is stored as 70000 - 65536 = 4464 and
			// razdel 300 as 44.
			MsrvRecordEvent evt = new MsrvRecordEvent();
			evt.TimeStamp = TimePacked.Now();
			evt.StiId = (uint)serial;
			evt.StiMsgId = (ushort)msgId;
			evt.StiRazdel = (byte)razdel;
			evt.DevId = (uint)serial;
			evt.DevAdr = 0;
			evt.DevTyp = typ;
			evt.Event.Code = (ushort)code;
			// -1 means no payload: the event keeps its default type, Len 0 and zero data.
			// Otherwise one byte is stored, so data 300 becomes 44.
			if (data != -1)
			{
				evt.Event.Typ = MsrvDataTyp.IntegerData;
				evt.Event.Len = 1;
				evt.Event.Data8 = (byte)data;
			}
			return evt;
		}

	} // End of class MsrvRecordEvent

} // End of namespace SharpLib
