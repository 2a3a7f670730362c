using System;
using System.Globalization;

namespace SharpLib
{
    /// <summary>
    /// Методы расширения значений любого типа (содержимое элементов, значения полей).
    /// </summary>
    public static class ExtensionObject
    {
        /// <summary>
        /// Не число: -1.
        /// </summary>
        public static int ToIntEx(this object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture).ToIntEx();
        }

        public static long ToInt64Ex(this object value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }
    }
}
