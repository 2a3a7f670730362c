using System;

namespace SharpLib
{
    /// <summary>
    /// Операции с байтовыми буферами.
    /// </summary>
    public static class Mem
    {
        #region Copy

        public static void Copy(byte[] dest, byte[] src, int count)
        {
            // Both arrays are used from index 0.
            Array.Copy(src, 0, dest, 0, count);
        }

        /// <summary>
        /// Пустой источник (null) ничего не копирует.
        /// </summary>
        public static void Copy(byte[] dest, int destOffset, byte[] src)
        {
            if (src == null) return;

            Array.Copy(src, 0, dest, destOffset, src.Length);
        }

        public static byte[] Clone(byte[] src)
        {
            // A null src throws on src.Length.
            return Clone(src, 0, src.Length);
        }

        public static byte[] Clone(byte[] src, int offset, int count)
        {
            byte[] result = new byte[count];
            // Array.Copy throws if offset+count runs past src; nothing is clamped.
            Array.Copy(src, offset, result, 0, count);
            return result;
        }

        #endregion

        #region Put

        /// <summary>
        /// Запись size младших байт значения, Little - младший байт первым.
        /// </summary>
        internal static void PutBytes(byte[] buffer, int offset, ulong value, int size, Endianess endian)
        {
            for (int i = 0; i < size; i++)
            {
                // Byte i of the value, counting from the least significant, goes to position i or
                // its mirror. Example: 0x1234 with size 2 is written as 34 12 for Little and 12 34
                // for Big. Bits above size*8 are dropped, and the buffer must hold offset+size
                // bytes.
                int pos = (endian == Endianess.Little) ? i : size - 1 - i;
                buffer[offset + pos] = (byte)(value >> (8 * i));
            }
        }

        public static void PutByte8(byte[] buffer, int offset, byte value)
        {
            buffer[offset] = value;
        }

        public static void PutByte16(byte[] buffer, int offset, UInt16 value, Endianess endian)
        {
            PutBytes(buffer, offset, value, 2, endian);
        }

        public static void PutByte32(byte[] buffer, int offset, UInt32 value, Endianess endian)
        {
            PutBytes(buffer, offset, value, 4, endian);
        }

        public static void PutByte64(byte[] buffer, int offset, UInt64 value, Endianess endian)
        {
            PutBytes(buffer, offset, value, 8, endian);
        }

        #endregion

        #region Float

        // Числа с плавающей точкой хранятся младшим байтом вперед.
        public static float GetFloat(byte[] buffer, int offset)
        {
            // The bits are reinterpreted, not converted, so a value written by PutFloat reads back
            // bit for bit, NaN included.
            return BitConverter.Int32BitsToSingle((int)buffer.GetByte32Ex(offset, Endianess.Little));
        }

        public static void PutFloat(byte[] buffer, int offset, float value)
        {
            PutByte32(buffer, offset, (UInt32)BitConverter.SingleToInt32Bits(value), Endianess.Little);
        }

        public static double GetDouble(byte[] buffer, int offset)
        {
            return BitConverter.Int64BitsToDouble((long)buffer.GetByte64Ex(offset, Endianess.Little));
        }

        public static void PutDouble(byte[] buffer, int offset, double value)
        {
            // Doubles follow the same little-endian rule as floats, over eight bytes.
            PutByte64(buffer, offset, (UInt64)BitConverter.DoubleToInt64Bits(value), Endianess.Little);
        }

        #endregion
    }
}
