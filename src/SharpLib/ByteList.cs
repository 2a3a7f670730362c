using System;
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Последовательная запись и чтение полей в байтовом буфере. Чтение идет с позиции Offset.
    /// </summary>
    public class ByteList
    {
        #region Private fields

        /// <summary>
        /// Fields are appended at the end, and reads start at _offset, so writing never moves the
        /// read position.
        /// </summary>
        private List<byte> _list;
        /// <summary>
        /// This only grows: no member here moves it back.
        /// </summary>
        private int _offset;

        #endregion

        #region Properties

        public int Offset
        {
            get { return _offset; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// ToArray makes a new copy on every access, so changing the returned array leaves the list
        /// as it was.
        /// </summary>
        public byte[] Buffer
        {
            get { return ToBuffer(); }
        }

        #endregion

        #region Constructors

        public ByteList()
        {
            _list = new List<byte>();
            _offset = 0;
        }

        public ByteList(byte[] buffer)
            : this()
        {
            AddBuffer(buffer);
        }

        #endregion

        #region Write

        public byte[] ToBuffer()
        {
            return _list.ToArray();
        }

        private void AddValue(ulong value, int size, Endianess endian)
        {
            byte[] buffer = new byte[size];
            Mem.PutBytes(buffer, 0, value, size, endian);
            _list.AddRange(buffer);
        }

        public void AddByte8(byte value)
        {
            _list.Add(value);
        }

        public void AddByte16(UInt16 value, Endianess endian)
        {
            AddValue(value, 2, endian);
        }

        public void AddByte32(UInt32 value, Endianess endian)
        {
            AddValue(value, 4, endian);
        }

        public void AddFloat(float value)
        {
            byte[] buffer = new byte[4];
            Mem.PutFloat(buffer, 0, value);
            _list.AddRange(buffer);
        }

        /// <summary>
        /// Строка в кодировке windows-1251; size > 0 - дополнить нулями или обрезать до size байт.
        /// </summary>
        public void AddString(string value, int size)
        {
            byte[] buffer = value.ToBufferEx();
            // A size of 0 or less keeps the whole string. With size 5, a 3-byte string gets two
            // zero bytes; with size 2, it loses its last byte.
            if (size > 0) Array.Resize(ref buffer, size);
            _list.AddRange(buffer);
        }

        /// <summary>
        /// Пустой буфер (null) ничего не добавляет.
        /// </summary>
        public void AddBuffer(byte[] buffer)
        {
            if (buffer != null) _list.AddRange(buffer);
        }

        public void AddBuffer(byte[] buffer, int offset, int count)
        {
            // Unlike AddBuffer(byte[]), a null buffer throws here, in the Array.Copy inside Clone.
            AddBuffer(Mem.Clone(buffer, offset, count));
        }

        #endregion

        #region Read

        private ulong GetValue(int size, Endianess endian)
        {
            return GetBuffer(size).GetBytesEx(0, size, endian);
        }

        public byte GetByte8()
        {
            // Reading past the end makes the list indexer throw, unlike GetBuffer, which returns
            // what is left.
            return _list[_offset++];
        }

        public UInt16 GetByte16(Endianess endian)
        {
            return (UInt16)GetValue(2, endian);
        }

        public UInt32 GetByte32(Endianess endian)
        {
            return (UInt32)GetValue(4, endian);
        }

        public float GetFloat()
        {
            return Mem.GetFloat(GetBuffer(4), 0);
        }

        public string GetString(int len)
        {
            return ExtensionString.Ansi.GetString(GetBuffer(len));
        }

        /// <summary>
        /// Не больше size байт: в конце буфера возвращается остаток.
        /// </summary>
        public byte[] GetBuffer(int size)
        {
            // Example: with Count 10, Offset 8 and size 4, this returns 2 bytes and leaves Offset
            // at 10. At the end the result is an empty array.
            size = Math.Min(size, _list.Count - _offset);

            byte[] buffer = _list.GetRange(_offset, size).ToArray();
            _offset += size;
            return buffer;
        }

        #endregion
    }
}
