/*
 * Declares the callback shape that receives a database event and its payload.
 */
namespace SharpLib
{
  public delegate void DatabaseCallback(object sender, DatabaseEvent evt, object data);
}
