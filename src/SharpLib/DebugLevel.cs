/*
 * Bit flags for debug message severity and traffic direction, combined with bitwise OR.
 */
using System;

namespace SharpLib
{
  [Flags]
  public enum DebugLevel
  {
    Off = 0x0000,
    Debug = 0x0001,
    Info = 0x0002,
    Warn = 0x0004,
    Error = 0x0008,

    In = 0x0400,
    Out = 0x0800,

    /// <summary>
    /// On is 0x000F; All adds In and Out, giving 0x0C0F.
    /// </summary>
    On = Debug | Info | Warn | Error,
    All = Debug | Info | Warn | Error | In | Out
  }
}
