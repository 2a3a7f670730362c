/*
 * Packs a date and time into one 32-bit value, shifting each field to its bit position, and
 * unpacks it again with masks. Extract reads the packed value from a byte buffer in little-endian
 * order.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Дата и время, упакованные в 32 бита (младшие биты первыми): секунды 6, минуты 6, часы 5,
    /// день 5, месяц 4, год от 2000 - 6.
    /// </summary>
    public class TimePacked
    {
        private UInt32 _data32;

        public UInt32 Data32
        {
            get { return _data32; }
            set { _data32 = value; }
        }

        public TimePacked(UInt32 data32)
        {
            _data32 = data32;
        }

        public TimePacked(DateTime time)
        {
            // Each field is ORed in at its shift, so second 30 and minute 20 give 30 | (20 << 6) =
            // 30 + 1280 = 1310; the year is stored as its offset from 2000.
            _data32 = (UInt32)(time.Second | (time.Minute << 6) | (time.Hour << 12) | (time.Day << 17) | (time.Month << 22) | ((time.Year - 2000) << 26));
        }

        public static TimePacked Now()
        {
            return new TimePacked(DateTime.Now);
        }

        /// <summary>
        /// Значение из буфера, младшим байтом вперед.
        /// </summary>
        public static TimePacked Extract(byte[] buffer, int offset)
        {
            return new TimePacked(buffer.GetByte32Ex(offset, Endianess.Little));
        }

        public DateTime ToDateTime()
        {
            int second = (int)(_data32 & 0x3F);
            int minute = (int)((_data32 >> 6) & 0x3F);
            int hour = (int)((_data32 >> 12) & 0x1F);
            int day = (int)((_data32 >> 17) & 0x1F);
            int month = (int)((_data32 >> 22) & 0x0F);
            // The year holds the top 6 bits, so no mask is needed after the shift by 26.
            int year = (int)(_data32 >> 26) + 2000;

            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}
