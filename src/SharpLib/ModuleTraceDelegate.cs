/*
 * Declares a callback that receives a single ModuleTraceMessage.
 */
namespace SharpLib
{
  public delegate void ModuleTraceDelegate(ModuleTraceMessage message);
}
