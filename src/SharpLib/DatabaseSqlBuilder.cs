using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SharpLib
{
  /// <summary>
  /// Класс построителя запросов к SQL серверу
  /// </summary>
  public class DatabaseSqlBuilder
  {
    #region PRIVATE

    /// <summary>
    /// Тип базы
    /// </summary>
    private DataBaseTyp _typ;
    /// <summary>
    /// Название таблицы
    /// </summary>
    private string _tableName;
    /// <summary>
    /// Полученные параметры
    /// </summary>
    private List<DatabaseSqlParametr> _params;
    /// <summary>
    /// Условия
    /// </summary>
    private List<DatabaseSqlParametr> _wheres;

    #endregion

    #region PUBLIC

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="typ">Тип базы (PostgreSQL или MS SQL)</param>
    public DatabaseSqlBuilder(DataBaseTyp typ)
    {
      _typ = typ;
      _tableName = "";
      _params = new List<DatabaseSqlParametr>();
      _wheres = new List<DatabaseSqlParametr>();
    }
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="typ">Тип базы (PostgreSQL или MS SQL)</param>
    /// <param name="tableName">Имя таблицы</param>
    public DatabaseSqlBuilder(DataBaseTyp typ, string tableName)
      : this(typ)
    {
      _tableName = tableName;
    }

    /// <summary>
    /// Builds the body of a PostgreSQL escape-string literal for bytea, in escape format. Each
    /// non-printable byte becomes two backslashes plus three octal digits, which is why the
    /// capacity is 5 chars per byte. Example: 39 gives 39&gt;&gt;6=0, (39&gt;&gt;3)&amp;7=4,
    /// 39&amp;7=7, so "\\047"; 200 gives 3, 1, 0, so "\\310".
    /// </summary>
    private string ConvertToByteA(byte[] data)
    {
      // The buffer is created with room for an octal escape of every byte
      var buffer = new StringBuilder(data.Length * 5);

      // Printable ASCII characters are appended as is,
      // except the quote (39) and the backslash (92).
      // Every other byte is written as an octal escape, which looks like \\000
      foreach (byte b in data)
      {
        // 0x20..0x7E is printable ASCII. The quote would end the E'' literal and a backslash would
        // start an escape, so both go through the octal branch.
        if (b >= 0x20 && b < 0x7f && b != 0x27 && b != 0x5c)
          buffer.Append((char)b);
        else
          buffer.Append(@"\\")
                .Append((char)((byte)'0' + ((7 & (b >> 6)))))
                .Append((char)((byte)'0' + ((7 & (b >> 3)))))
                .Append((char)((byte)'0' + (7 & b)));
      }

      // return the string representation
      return buffer.ToString();
    }

    private void Add(string name, DatabaseSqlDataTyp typ, object value)
    {
      DatabaseSqlParametr param = new DatabaseSqlParametr(name, typ, value);
      _params.Add(param);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, int value)
    {
      Add(name, DatabaseSqlDataTyp.Int, value);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, string value)
    {
      Add(name, DatabaseSqlDataTyp.Text, value);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, DateTime value)
    {
      Add(name, DatabaseSqlDataTyp.Timestamp, value);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, bool value)
    {
      Add(name, DatabaseSqlDataTyp.Boolean, value);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, double value)
    {
      Add(name, DatabaseSqlDataTyp.Double, value);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void Add(string name, byte[] value)
    {
      Add(name, DatabaseSqlDataTyp.Bytea, value);
    }

    private void AddWhere(string name, DatabaseSqlDataTyp typ, object value)
    {
      DatabaseSqlParametr param = new DatabaseSqlParametr(name, typ, value);
      _wheres.Add(param);
    }

    /// <summary>
    /// Добавить параметр
    /// </summary>
    /// <param name="name">Название</param>
    /// <param name="value">Значение</param>
    public void AddWhere(string name, int value)
    {
      AddWhere(name, DatabaseSqlDataTyp.Int, value);
    }

    private string GetParamNames()
    {
      string text = "";

      foreach (var param in _params)
      {
        text += string.Format("{0},", param.Name);
      }

      text = text.TrimEnd(",");    //Удалить последнюю запятую

      return text;
    }

    private string ValueToText(DatabaseSqlDataTyp typ, object value)
    {
      string text = "";

      switch (typ)
      {
        case DatabaseSqlDataTyp.Boolean:
          // Booleans are sent as quoted text literals that PostgreSQL casts to boolean.
          text = ((bool)value) ? "'true'" : "'false'";
          break;

        case DatabaseSqlDataTyp.Char:
          text = ((char)value).ToString();
          break;

        case DatabaseSqlDataTyp.Varсhar:
        case DatabaseSqlDataTyp.Text:
          // Single quotes are doubled so the value cannot close the surrounding literal. The E
          // prefix reads the doubled backslashes back as one, and a NUL char becomes a backslash
          // followed by '0'.
          text = ((string)value).Replace("'", "''").Replace(@"\", @"\\").Replace("\0", @"\\0");
          text = "E'" + text + "'";
          break;

        case DatabaseSqlDataTyp.Smallint:
        case DatabaseSqlDataTyp.Int:
        case DatabaseSqlDataTyp.Bigint:
        case DatabaseSqlDataTyp.Serial:
        case DatabaseSqlDataTyp.Bigserial:
          // Every integer kind shares this path and prints as plain decimal digits, whatever the
          // column width.
          text = ((Int64)value.ToInt64Ex()).ToString();
          break;

        case DatabaseSqlDataTyp.Real:
        case DatabaseSqlDataTyp.Double:
          // Invariant culture keeps '.' as the separator. Under a culture using ',', 1.5 would
          // print as "1,5" and split into two items of the VALUES list.
          text = ((double)value).ToString(CultureInfo.InvariantCulture);
          break;

        case DatabaseSqlDataTyp.Date:
          var date = (DateTime)value;
          text = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
          text = "'" + text + "'";
          break;

        case DatabaseSqlDataTyp.Time:
          var time = (DateTime)value;
          text = time.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
          text = "'" + text + "'";
          break;

        case DatabaseSqlDataTyp.Timestamp:
          // Written to whole seconds in 24-hour form. Fractions of a second are dropped.
          text = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
          text = "'" + text + "'";
          break;

        case DatabaseSqlDataTyp.Bytea:
          var value_b = (byte[])value;
          if (value_b != null && value_b.Length > 0)
          {
            // The E prefix makes the server read backslash escapes, turning "\\047" into \047 for
            // bytea input. A null or empty array gives E'', an empty bytea, so ConvertToByteA
            // never sees null.
            text = string.Format("E'{0}'", ConvertToByteA(value_b));
          }
          else
          {
            text = "E''";
          }
          break;
      }

      // Types not listed in the switch yield an empty string.
      return text;
    }

    private string GetParamValues()
    {
      string text = "";

      foreach (var param in _params)
      {
        // Values follow the same list order as GetParamNames, so the nth value lands in the nth
        // column. Names are not checked for duplicates.
        text += string.Format("{0},", ValueToText(param.Typ, param.Value));
      }

      text = text.TrimEnd(",");    //Удалить последнюю запятую

      return text;
    }

    private string GetParamWheres()
    {
      string text = "";

      foreach (var param in _wheres)
      {
        // Only equality conditions are built, all joined by AND.
        text += string.Format("{0}={1} AND ", param.Name, ValueToText(param.Typ, param.Value));
      }

      text = text.TrimEnd(" AND ");    //Удалить AND

      return text;
    }

    private string GetParamUpdates()
    {
      string text = "";

      foreach (var param in _params)
      {
        text += string.Format("{0}={1},", param.Name, ValueToText(param.Typ, param.Value));
      }

      text = text.TrimEnd(",");    //Удалить последнюю запятую

      return text;
    }

    private string GetSqlText(DatabaseSqlQueryTyp sqlTyp)
    {
      string text = "";

      switch (sqlTyp)
      {
        case DatabaseSqlQueryTyp.Insert:
          text = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", this._tableName, GetParamNames(), GetParamValues());
          break;

        case DatabaseSqlQueryTyp.Delete:
          text = string.Format("DELETE FROM {0} WHERE {1}", _tableName, GetParamWheres());
          break;

        case DatabaseSqlQueryTyp.Update:
          // SET is built from the Add parameters and WHERE from the AddWhere parameters. The two
          // lists never mix.
          text = string.Format("UPDATE {0} SET {1} WHERE {2}", _tableName, GetParamUpdates(), GetParamWheres());
          break;

        default:
          // Any other query kind produces an empty statement.
          return "";
      }

      return text;
    }

    /// <summary>
    /// Создать запрос Insert
    /// </summary>
    /// <param name="primary_key"></param>
    /// <returns></returns>
    public string GetInsertText(string primary_key)
    {
      // RETURNING makes the insert hand back the named column, usually a generated key. The name
      // is inserted as is. Only the insert text gets a trailing semicolon.
      return GetSqlText(DatabaseSqlQueryTyp.Insert) + " RETURNING " + primary_key + ";";
    }

    /// <summary>
    /// Создать запрос Update
    /// </summary>
    /// <returns></returns>
    public string GetUpdateText()
    {
      return GetSqlText(DatabaseSqlQueryTyp.Update);
    }

    /// <summary>
    /// Создать запрос Delete
    /// </summary>
    /// <returns></returns>
    public string GetDeleteText()
    {
      return GetSqlText(DatabaseSqlQueryTyp.Delete);
    }

    #endregion
  }
}
