using System;

namespace SharpLib
{
    /// <summary>
    /// Методы расширения целых чисел.
    /// </summary>
    public static class ExtensionInteger
    {
        public static byte[] ToBufferEx(this UInt32 value, Endianess endian)
        {
            byte[] buffer = new byte[4];
            Mem.PutByte32(buffer, 0, value, endian);
            return buffer;
        }

        public static byte[] ToBufferEx(this UInt16 value, Endianess endian)
        {
            byte[] buffer = new byte[2];
            Mem.PutByte16(buffer, 0, value, endian);
            return buffer;
        }

        public static byte[] ToBufferEx(this byte value)
        {
            return new byte[] { value };
        }

        /// <summary>
        /// Обратный порядок байт: 0x0A000001 -> 0x0100000A.
        /// </summary>
        public static UInt32 SwitchOrderEx(this UInt32 value)
        {
            // The value is written big-endian and read back little-endian, so its four bytes are
            // reversed. Applying it twice gives the original value.
            return value.ToBufferEx(Endianess.Big).GetByte32Ex(0, Endianess.Little);
        }

        public static string ToStringEx(this int value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Запись в системе счисления radix (2, 8, 10 или 16).
        /// </summary>
        public static string ToStringEx(this UInt32 value, int radix)
        {
            // Widened to long so values above int.MaxValue print as positive in base 10:
            // 4000000000 stays "4000000000". Radixes other than 2, 8, 10 and 16 throw
            // ArgumentException.
            return Convert.ToString((long)value, radix);
        }
    }
}
