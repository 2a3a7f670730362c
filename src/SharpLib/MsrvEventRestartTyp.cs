/*
 * Maps numeric restart-cause codes to Russian text held in Description attributes, readable
 * through reflection.
 */
using System.ComponentModel;

namespace SharpLib
{
  /// <summary>
  /// Internal, so usable only inside this assembly; codes 0 to 8 are explicit.
  /// </summary>
  enum MsrvEventRestartTyp
  {
    [Description("Сброс в результате перехода по адресу 0x0000")]
    RESTART_RJMP = 0,
    
    [Description("Сброс в результате команды JTAG 'AVR_RESET'")]
    RESTART_JTAG = 1,
    
    [Description("Сброс от сторожевого таймера WDT")]
    RESTART_WDT = 2,
    
    [Description("Сброс при понижении питания")]
    RESTART_BOD = 3,
    
    [Description("Сброс от низкого уровня на линии 'RESET'")]
    RESTART_RESET = 4,
    
    [Description("Сброс от выключения питания")]
    RESTART_PWR = 5,
    
    [Description("Сброс при повышении напряжения ядра (1.8В)")]
    RESTART_WAKEUP = 6,
    
    [Description("Программный сброс")]
    RESTART_SOFT = 7,
    
    [Description("Удаленный рестарт")]
    RESTART_REMOTE = 8,
    
    /// <summary>
    /// Codes 9 to 99 match no member, so casting one gives an unnamed value.
    /// </summary>
    [Description("Неопределен")]
    RESTART_UNKNOW = 100
  }
}
