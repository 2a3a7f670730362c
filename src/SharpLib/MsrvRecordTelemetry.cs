/*
 * Telemetry record for one floating-point reading: a packed time stamp, a Num byte and the value.
 * GetBuffer writes the type byte, the time stamp as a little-endian 32-bit value, Num and the
 * float. SetBuffer reads them back in the same order.
 */
using System;

namespace SharpLib
{
	class MsrvRecordTelemetry : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. MsrvRecord
		TimePacked _timeStamp;
		byte _num;
		float _value;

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
		public float Value
		{
			get { return _value; }
			set { _value = value; }
		}

		// ----------------------------------------------------------------------
		// Конструктор
		// ----------------------------------------------------------------------
		public MsrvRecordTelemetry()
			: base(MsrvRecordTyp.TelemetryFloat)
		{
			// Num and Value start at 0. Only the time stamp needs an object, because SetBuffer
			// sets its Data32 in place.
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
			// The float goes through AddFloat and GetFloat with no endianness argument, unlike the
			// time stamp.
			buf.AddFloat(Value);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			Num = buf.GetByte8();
			Value = buf.GetFloat();
		}

	} // End of class MsrvRecordTelemetry

} // End of namespace SharpLib
