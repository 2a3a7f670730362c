using System.Xml.Serialization;
using SharpLib;

namespace SharpLib
{
  /// <summary>
  /// Класс построителя запросов PostgreSql
  /// </summary>
  public class PostgreSqlBuilder : DatabaseSqlBuilder
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="tableName">Имя таблицы</param>
    public PostgreSqlBuilder(string tableName)
      : base(DataBaseTyp.PostgreSql, tableName)
    {
      
    }
  }
}
