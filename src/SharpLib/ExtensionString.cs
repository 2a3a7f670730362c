using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Методы расширения строк.
    /// </summary>
    public static class ExtensionString
    {
        /// <summary>
        /// Кодировка windows-1251 (в ней сервер принимает и отдает XML).
        /// </summary>
        public static readonly Encoding Ansi = GetAnsi();

        private static Encoding GetAnsi()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1251);
        }

        #region Check

        public static bool IsValid(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsNotValid(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        #endregion

        #region Convert

        /// <summary>
        /// Не число: -1.
        /// </summary>
        public static int ToIntEx(this string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : -1;
        }

        /// <summary>
        /// Не число: 0.
        /// </summary>
        public static UInt32 ToUInt32Ex(this string value)
        {
            UInt32 result;
            return UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static DateTime ToDateTimeEx(this string value, TimeStampFormat format)
        {
            return DateTime.ParseExact(value, ExtensionDateTime.GetPattern(format), CultureInfo.InvariantCulture);
        }

        public static byte[] ToBufferEx(this string value)
        {
            return Ansi.GetBytes(value);
        }

        /// <summary>
        /// Байты из шестнадцатеричной записи: "01AB" дает { 1, 0xAB } (обратно к byte[].ToAsciiEx).
        /// </summary>
        public static byte[] ToAsciiBufferEx(this string value)
        {
            return Convert.FromHexString(value);
        }

        /// <summary>
        /// Адрес IPv4 из точечной записи или имени узла ("localhost").
        /// </summary>
        public static IPAddress ToIpEx(this string value)
        {
            IPAddress ip;
            if (IPAddress.TryParse(value, out ip)) return ip;

            return Dns.GetHostAddresses(value).First(x => x.AddressFamily == AddressFamily.InterNetwork);
        }

        #endregion

        #region Edit

        public static string[] SplitEx(this string value, string separator)
        {
            return value.Split(new[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Позиция сразу за найденной подстрокой или -1.
        /// </summary>
        public static int SearchEx(this string value, string sub, int start = 0)
        {
            int index = value.IndexOf(sub, start, StringComparison.Ordinal);
            return (index == -1) ? -1 : index + sub.Length;
        }

        /// <summary>
        /// Замена участка [start, end) строкой text.
        /// </summary>
        public static string ReplaceEx(this string value, string text, int start, int end)
        {
            return value.Substring(0, start) + text + value.Substring(end);
        }

        /// <summary>
        /// Удалить tail один раз, если строка им заканчивается.
        /// </summary>
        public static string TrimEnd(this string value, string tail)
        {
            return value.EndsWith(tail, StringComparison.Ordinal) ? value.Substring(0, value.Length - tail.Length) : value;
        }

        #endregion
    }
}
