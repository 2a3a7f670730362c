/*
 * Telemetry record for one 16-bit ADC reading: the type byte, a little-endian 32-bit time stamp,
 * the Num byte and the little-endian 16-bit value, 1 + 4 + 1 + 2 = 8 bytes. SetBuffer reads the
 * fields in the same order GetBuffer writes them.
 */
using System;

namespace SharpLib
{
	class MsrvRecordTelemetryAdc : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. MsrvRecord
		TimePacked _timeStamp;
		byte _num;
		UInt16 _value;

		// -------------------------------------------------------------------------
		// Свойства
		// -------------------------------------------------------------------------
		public TimePacked TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		public byte Num
		{
			get { return _num; }
			set { _num = value; }
		}
		public ushort Value
		{
			get { return _value; }
			set { _value = value; }
		}

		// -------------------------------------------------------------------------
		// Конструктор
		// -------------------------------------------------------------------------
		public MsrvRecordTelemetryAdc()
			: base(MsrvRecordTyp.TelemetryAdc)
		{
			// The time stamp starts as a zero-valued object because SetBuffer sets its Data32 in
			// place rather than creating one.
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
			buf.AddByte8(Num);
			// Little-endian order puts the low byte first, so Value 0x0400 is written as 00 04.
			buf.AddByte16(Value, Endianess.Little);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			Num = buf.GetByte8();
			Value = buf.GetByte16(Endianess.Little);
		}

	} // End of class MsrvRecordTelemetryAdc
}
