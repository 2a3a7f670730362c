/*
 * Declares the handler signature for received raw bytes and their sender.
 */
namespace SharpLib
{
  public delegate void ModuleDataReceivedEventHandler(object sender, byte[] buffer);
}
