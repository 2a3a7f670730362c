using System;
using System.Linq;

namespace SharpLib
{
    /// <summary>
    /// Методы расширения байтовых буферов.
    /// </summary>
    public static class ExtensionBuffer
    {
        /// <summary>
        /// Значение из size байт, Little - младший байт первым.
        /// </summary>
        internal static ulong GetBytesEx(this byte[] buffer, int offset, int size, Endianess endian)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int pos = (endian == Endianess.Little) ? i : size - 1 - i;
                value |= (ulong)buffer[offset + pos] << (8 * i);
            }
            return value;
        }

        public static UInt16 GetByte16Ex(this byte[] buffer, int offset, Endianess endian)
        {
            return (UInt16)buffer.GetBytesEx(offset, 2, endian);
        }

        public static UInt32 GetByte32Ex(this byte[] buffer, int offset, Endianess endian)
        {
            return (UInt32)buffer.GetBytesEx(offset, 4, endian);
        }

        public static UInt64 GetByte64Ex(this byte[] buffer, int offset, Endianess endian)
        {
            return buffer.GetBytesEx(offset, 8, endian);
        }

        public static void SetByte32Ex(this byte[] buffer, int offset, UInt32 value, Endianess endian)
        {
            Mem.PutByte32(buffer, offset, value, endian);
        }

        /// <summary>
        /// Шестнадцатеричная запись байтов через separator: { 1, 0xAB } и " " дают "01 AB"
        /// (обратно к string.ToAsciiBufferEx без разделителя).
        /// </summary>
        public static string ToAsciiEx(this byte[] buffer, string separator)
        {
            return string.Join(separator, buffer.Select(x => x.ToString("X2")));
        }
    }
}
