/*
 * Lists module thread states; values are implicit, starting with Unknow at zero.
 */
namespace SharpLib
{
  public enum ModuleThreadState
  {
    Unknow,
    Run,
    Runing,
    Suspending,
    Suspend,
    Stoping,
    Stop
  }
}
