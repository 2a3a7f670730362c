using System;
using System.Data;

namespace SharpLib
{
    /// <summary>
    /// Чтение полей строки результата запроса; пустое значение (NULL) дает 0, "", MinValue или
    /// пустой буфер.
    /// </summary>
    public static class ExtensionDataRow
    {
        public static int ToIntEx(this DataRow row, string column)
        {
            // A column name missing from the table throws. A stored 0 and NULL give the same
            // result.
            object value = row[column];
            return (value == DBNull.Value) ? 0 : Convert.ToInt32(value);
        }

        public static string ToStringEx(this DataRow row, string column)
        {
            object value = row[column];
            return (value == DBNull.Value) ? "" : Convert.ToString(value);
        }

        public static DateTime ToDateTimeEx(this DataRow row, string column)
        {
            object value = row[column];
            return (value == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        public static byte[] ToBufferEx(this DataRow row, string column)
        {
            object value = row[column];
            // Non-NULL values must already be byte[]; any other type makes the cast throw.
            return (value == DBNull.Value) ? new byte[0] : (byte[])value;
        }
    }
}
