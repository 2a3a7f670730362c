/*
 * Record of type ContactID that holds a packed time stamp and an 8-byte data block. GetBuffer
 * writes the type byte, the time stamp as a little-endian 32-bit value, and the data. SetBuffer
 * reads them back in the same order.
 */
using System;

namespace SharpLib
{
	class MsrvRecordContactID : MsrvRecord
	{
		// -------------------------------------------------------------------------
		// Константы
		// -------------------------------------------------------------------------
		const int DATA_SIZE = 8;

		// -------------------------------------------------------------------------
		// Переменные
		// -------------------------------------------------------------------------
		// см. MsrvRecord
		TimePacked _timeStamp;
		byte[] _data;

		// -------------------------------------------------------------------------
		// Свойства
		// -------------------------------------------------------------------------
		public TimePacked TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		// -------------------------------------------------------------------------
		// Конструктор
		// -------------------------------------------------------------------------
		public MsrvRecordContactID()
			: base(MsrvRecordTyp.ContactID)
		{
			// Starts with a zero time stamp and 8 zero data bytes, which is the size SetBuffer
			// reads back.
			_timeStamp = new TimePacked(0);
			_data = new byte[DATA_SIZE];
		}

		// -------------------------------------------------------------------------
		// Методы преобразования (запись - чтение), т.е. упаковка - распаковка
		// -------------------------------------------------------------------------
		protected override byte[] GetBuffer()
		{
			ByteList buf = new ByteList();
			buf.AddByte8((byte)Typ);
			buf.AddByte32(TimeStamp.Data32, Endianess.Little);
			// Writes Data at whatever length it has, while SetBuffer reads back exactly 8 bytes.
			// Data should therefore stay 8 bytes long for the record to round-trip, making 1 + 4 +
			// 8 = 13 bytes in all.
			buf.AddBuffer(Data);
			return buf.Buffer;
		}
		protected override void SetBuffer(byte[] buffer)
		{
			ByteList buf = new ByteList(buffer);
			Typ = (MsrvRecordTyp)buf.GetByte8();
			// Sets Data32 on the TimeStamp instance already held instead of assigning a new one.
			TimeStamp.Data32 = buf.GetByte32(Endianess.Little);
			Data = buf.GetBuffer(DATA_SIZE);
		}

	} // End of class
}
