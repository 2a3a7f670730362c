/*
 * Log record that carries a packed time stamp and a text value. The buffer is the type byte, the
 * little-endian 32-bit time stamp, a length byte, then the text, read back in that same order.
 */
using System;

namespace SharpLib
{
	class MsrvRecordLog : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. MsrvRecord
		TimePacked _timeStamp;
		byte _len;
		string _value;

		// -------------------------------------------------------------------------
		// Свойства
		// -------------------------------------------------------------------------
		public TimePacked TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		public byte Len
		{
			get { return _len; }
			set { _len = value; }
		}
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		// ---------------------------------------------------------------------
		// Конструктор
		// ---------------------------------------------------------------------
		public MsrvRecordLog()
			: base(MsrvRecordTyp.Log)
		{
			_timeStamp = new TimePacked(0);
			// Value starts empty rather than null, so a new record always has a string to pack.
			_value = "";
		}

		// -------------------------------------------------------------------------
		// Методы преобразования (запись - чтение), т.е. упаковка - распаковка
		// -------------------------------------------------------------------------
		protected override byte[] GetBuffer()
		{
			ByteList buf = new ByteList();
			buf.AddByte8((byte)Typ);
			buf.AddByte32(TimeStamp.Data32, Endianess.Little);
			// Len is written as set and is not computed from Value. SetBuffer passes this byte to
			// GetString as the text length, so callers must keep Len in step with Value for the
			// record to read back.
			buf.AddByte8(Len);
			buf.AddString(Value, 0);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			Len = buf.GetByte8();
			Value = buf.GetString(Len);
		}

	} // End of class MsrvRecordLog
}
