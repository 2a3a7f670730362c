namespace SharpLib
{
  /// <summary>Типы баз данных с точки зрения sql</summary>
  public enum DataBaseTyp
  {
    /// <summary>Неопределен</summary>
    Unknow = 0,

    /// <summary>SQL Server Compact</summary>
    SqlCompact = 1,

    /// <summary>PostgreSQL</summary>
    PostgreSql = 2,

    /// <summary>SQLite</summary>
    Sqlite = 3,

    /// <summary>MySQL</summary>
    MySql = 4,
  }
}
