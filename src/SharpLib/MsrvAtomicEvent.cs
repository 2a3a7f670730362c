/*
 * Packs and unpacks one fixed-size event of TOTAL_SIZE bytes: a little-endian 16-bit code, one
 * type byte, one length byte and an 8-byte data area. The typed Data properties read and write the
 * start of that area. Buffer converts the whole structure to and from bytes through GetBuffer and
 * SetBuffer. MsrvRecordEvent embeds one of these at the end of its record.
 */
using System;

namespace SharpLib
{
    public class MsrvAtomicEvent
    {
        // ---------------------------------------------------------------------
        // Константы
        // ---------------------------------------------------------------------        
        const int DATA_SIZE = 8;
        /// <summary>
        /// 2 + 1 + 1 + 8 = 12 bytes. MsrvRecordEvent reads exactly this many bytes for its embedded
        /// event.
        /// </summary>
        public const int TOTAL_SIZE = 2 + 1 + 1 + DATA_SIZE; // Размер всей структуры

        // ---------------------------------------------------------------------
        // Внутренние переменные
        // ---------------------------------------------------------------------
        UInt16 _code;               // Код события
        MsrvDataTyp _typ;           // Тип данных
        byte _len;              // Длина полезных данных
        byte[] _data;               // Полезные данные

        // ---------------------------------------------------------------------
        // Свойства
        // ---------------------------------------------------------------------
        public UInt16 Code { get { return _code; } set { _code = value; } }
        public MsrvDataTyp Typ { get { return _typ; } set { _typ = value; } }
        public byte Len { get { return _len; } set { _len = value; } }
        public byte[] Data { get { return _data; } set { _data = value; } }
        /// <summary>
        /// All typed views share offset 0 of Data, so writing one overwrites the others. Setting
        /// Data16 = 0x1234 puts 0x34 in Data[0] and 0x12 in Data[1].
        /// </summary>
        public byte Data8 { get { return Data[0]; } set { Data[0] = value; } }
        public UInt16 Data16
        {
            get { return Data.GetByte16Ex( 0, Endianess.Little); }
            set { Mem.PutByte16(Data, 0, value, Endianess.Little); }
        }
        public UInt32 Data32
        {
            get { return Data.GetByte32Ex( 0, Endianess.Little); }
            set { Mem.PutByte32(Data, 0, value, Endianess.Little); }
        }
        public UInt64 Data64
        {
            get { return Data.GetByte64Ex( 0, Endianess.Little); }
            set { Mem.PutByte64(Data, 0, value, Endianess.Little); }
        }
        public float DataFloat
        {
            // Float and double go through Mem without an endianness argument, unlike the integer
            // views.
            get { return Mem.GetFloat(Data, 0); }
            set { Mem.PutFloat(Data, 0, value); }
        }
        public double DataDouble
        {
            get { return Mem.GetDouble(Data, 0); }
            set { Mem.PutDouble(Data, 0, value); }
        }
        public byte[] Buffer { get { return GetBuffer(); } set { SetBuffer(value); } }

        // ---------------------------------------------------------------------
        // Конструктор
        // ---------------------------------------------------------------------
        public MsrvAtomicEvent()
        {
            // The data area starts as 8 zero bytes, which leaves room even for Data64.
            _data = new byte[DATA_SIZE];
        }

        // ---------------------------------------------------------------------
        // Методы преобразования (запись - чтение), т.е. упаковка - распаковка
        // ---------------------------------------------------------------------
        byte[] GetBuffer()
        {
            ByteList buf = new ByteList();
            buf.AddByte16(Code, Endianess.Little);
            buf.AddByte8((byte)Typ);
            buf.AddByte8(Len);
            buf.AddBuffer(Data, 0, DATA_SIZE);  // вся область данных, Len - сколько в ней полезных
            return buf.Buffer;
        }
        void SetBuffer(byte[] buffer)
        {
            // Reads the fields in the same order GetBuffer writes them. Data is replaced by the 8
            // bytes read from the input, whatever Len says.
            ByteList buf = new ByteList(buffer);
            Code = buf.GetByte16(Endianess.Little);
            Typ = (MsrvDataTyp)buf.GetByte8();
            Len = buf.GetByte8();
            Data = buf.GetBuffer(DATA_SIZE);
        }

    } // End of class MsrvAtomicEvent

} // End of namespace SharpLib
