/*
 * Lists device event codes and, through the ToStringEx extension, maps each to a Russian display
 * name; UNKNOW and any number without a named member fall to the default text.
 */
namespace SharpLib
{
  /// <summary>Коды событий прибора, передаваемые в записи события</summary>
  public enum MsrvEventTyp
  {
    /// <summary>
    /// Zero stands for an unknown event; ToStringEx has no case for it, so it shows the default
    /// name.
    /// </summary>
    UNKNOW = 0,
    SEC_GUARD = 1,
    SEC_MODE_ON = 2,
    SEC_MODE_OFF = 3,
    SEC_RESTART = 4,
    SEC_TEST = 5,
    SEC_TEST_DIRECT = 6,
    /// <summary>
    /// Codes 7 to 16 are the SEC_SHLEIF group; 14 to 16 report restores after alarm, fault and
    /// fire.
    /// </summary>
    SEC_SHLEIF_ALARM = 7,
    SEC_SHLEIF_WARNING = 8,
    SEC_SHLEIF_FIRE = 9,
    SEC_SHLEIF_FIRE_AFTER_WARNING = 10,
    SEC_SHLEIF_FIRE_FAULT = 11,
    SEC_SHLEIF_ON_BREAK = 12,
    SEC_SHLEIF_ON_SHORT = 13,
    SEC_SHLEIF_RESTORE_ALARM = 14,
    SEC_SHLEIF_RESTORE_FAULT = 15,
    SEC_SHLEIF_RESTORE_FIRE = 16,
    GENERAL_TAMPER_FAULT = 17,
    GENERAL_TAMPER_NORM = 18,
    SCUD_OPEN = 19,
    SCUD_NOCLOSE = 20
  }
}

namespace SharpLib
{
  /// <summary>Названия событий для списков</summary>
  public static class MsrvEventTypExtension
  {
    /// <summary>
    /// A switch over every named member except UNKNOW; casting an int such as 21 to the enum
    /// compiles and yields the default text.
    /// </summary>
    public static string ToStringEx(this MsrvEventTyp value)
    {
      switch (value)
      {
        case MsrvEventTyp.SEC_GUARD: return "Охрана";
        case MsrvEventTyp.SEC_MODE_ON: return "Постановка на охрану";
        case MsrvEventTyp.SEC_MODE_OFF: return "Снятие с охраны";
        case MsrvEventTyp.SEC_RESTART: return "Рестарт";
        case MsrvEventTyp.SEC_TEST: return "Тест";
        case MsrvEventTyp.SEC_TEST_DIRECT: return "Тест прямой";
        case MsrvEventTyp.SEC_SHLEIF_ALARM: return "Тревога шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_WARNING: return "Внимание шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_FIRE: return "Пожар шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_FIRE_AFTER_WARNING: return "Пожар после внимания";
        case MsrvEventTyp.SEC_SHLEIF_FIRE_FAULT: return "Неисправность пожарного шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_ON_BREAK: return "Обрыв шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_ON_SHORT: return "Замыкание шлейфа";
        case MsrvEventTyp.SEC_SHLEIF_RESTORE_ALARM: return "Восстановление после тревоги";
        case MsrvEventTyp.SEC_SHLEIF_RESTORE_FAULT: return "Восстановление после неисправности";
        case MsrvEventTyp.SEC_SHLEIF_RESTORE_FIRE: return "Восстановление после пожара";
        case MsrvEventTyp.GENERAL_TAMPER_FAULT: return "Тампер: вскрытие";
        case MsrvEventTyp.GENERAL_TAMPER_NORM: return "Тампер: норма";
        case MsrvEventTyp.SCUD_OPEN: return "СКУД: открытие";
        case MsrvEventTyp.SCUD_NOCLOSE: return "СКУД: не закрыто";
        // Reached by UNKNOW and by any number without a named member.
        default: return "Неизвестное событие";
      }
    }
  }
}
