/*
 * Lists database event kinds; Message is the only value defined.
 */
namespace SharpLib
{
  public enum DatabaseEvent
  {
    Message
  }
}
