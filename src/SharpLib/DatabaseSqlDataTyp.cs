/*
 * Enumerates SQL column data types with fixed numeric codes, starting from Unknow at zero.
 */
namespace SharpLib
{
  public enum DatabaseSqlDataTyp
  {
    /// <summary>
    /// Zero is also the default value of an unset field of this type.
    /// </summary>
    Unknow = 0,
    Boolean = 1,
    Char = 2,
    Varсhar = 3,
    Text = 4,
    Smallint = 5,
    Int = 6,
    Bigint = 7,
    Real = 8,
    Double = 9,
    Date = 10,
    Time = 11,
    Timestamp = 12,
    Serial =13,    
    Bigserial =14,
    Bytea = 15,
  }
}
