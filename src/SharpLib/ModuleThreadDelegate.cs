/*
 * Declares a callback taking a sender and an untyped data object.
 */
namespace SharpLib
{
  public delegate void ModuleThreadDelegate(object sender, object data);
}
