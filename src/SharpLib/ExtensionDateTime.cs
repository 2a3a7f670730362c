using System;
using System.Globalization;

namespace SharpLib
{
    /// <summary>
    /// Методы расширения даты и времени.
    /// </summary>
    public static class ExtensionDateTime
    {
        internal static string GetPattern(TimeStampFormat format)
        {
            switch (format)
            {
                // This pattern has no ':' and no spaces, so the result can be part of a file name.
                case TimeStampFormat.Backup: return "yyyy-MM-dd_HH-mm-ss";
                case TimeStampFormat.YYYYMMDD: return "yyyyMMdd";
                default: return "dd.MM.yyyy HH:mm:ss";
            }
        }

        public static string ToStringEx(this DateTime value, TimeStampFormat format)
        {
            // Invariant culture keeps ':' as the time separator whatever the system settings.
            return value.ToString(GetPattern(format), CultureInfo.InvariantCulture);
        }
    }
}
