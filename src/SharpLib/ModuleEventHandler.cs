/*
 * Declares the handler signature for module events carrying ModuleEventArgs.
 */
namespace SharpLib
{
  public delegate void ModuleEventHandler(object sender, ModuleEventArgs args);
}
