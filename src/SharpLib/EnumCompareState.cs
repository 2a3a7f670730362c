/*
 * Holds a comparison outcome; Unknown, value zero, is the default.
 */
namespace SharpLib
{
  public enum EnumCompareState
  {
    Unknown, 
    Equal,
    Different
  }
}
