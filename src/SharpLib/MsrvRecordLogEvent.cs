/*
 * Log event record: a packed time stamp, a 16-bit code, a data type byte, a length byte and a
 * variable data block. GetBuffer writes these in order with little-endian integers. SetBuffer
 * reads them back, using the stored length to size the data block.
 */
using System;

namespace SharpLib
{
	class MsrvRecordLogEvent : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. MsrvRecord
		TimePacked _timeStamp;
		ushort _code;
		MsrvDataTyp _typData;
		byte _len;
		byte[] _data;

		// -------------------------------------------------------------------------
		// Свойства
		// -------------------------------------------------------------------------
		public TimePacked TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		public ushort Code
		{
			get { return _code; }
			set { _code = value; }
		}
		public MsrvDataTyp TypData
		{
			get { return _typData; }
			set { _typData = value; }
		}
		public byte Len
		{
			get { return _len; }
			set { _len = value; }
		}
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		// ---------------------------------------------------------------------
		// Конструктор
		// ---------------------------------------------------------------------
		public MsrvRecordLogEvent()
			: base(MsrvRecordTyp.LogEvent)
		{
			_timeStamp = new TimePacked(0);
			// Data starts empty, which matches the default Len of 0.
			_data = new byte[0];
		}

		// -------------------------------------------------------------------------
		// Методы преобразования (запись - чтение), т.е. упаковка - распаковка
		// -------------------------------------------------------------------------
		protected override byte[] GetBuffer()
		{
			ByteList buf = new ByteList();
			buf.AddByte8((byte)Typ);
			buf.AddByte32(TimeStamp.Data32, Endianess.Little);
			buf.AddByte16(Code, Endianess.Little);
			buf.AddByte8((byte)TypData);
			// Len is written as set rather than taken from Data.Length, and SetBuffer reads back
			// exactly Len bytes, so the two must agree. With Len 3 and 3 data bytes, the record is
			// 1 + 4 + 2 + 1 + 1 + 3 = 12 bytes.
			buf.AddByte8(Len);
			buf.AddBuffer(Data);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			Code = buf.GetByte16(Endianess.Little);
			TypData = (MsrvDataTyp)buf.GetByte8();
			Len = buf.GetByte8();
			Data = buf.GetBuffer(Len);
		}

	} // End of class MsrvRecordLogEvent
}
