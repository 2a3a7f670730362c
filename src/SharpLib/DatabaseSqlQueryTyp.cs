/*
 * Names data-changing SQL query kinds, with Unknow as the zero default.
 */
namespace SharpLib
{
  public enum DatabaseSqlQueryTyp
  {
    Unknow,
    Insert,
    Update,
    Delete,
  };
}
