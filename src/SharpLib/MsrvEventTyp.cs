namespace SharpLib
{
  /// <summary>Коды событий прибора, передаваемые в записи события</summary>
  public enum MsrvEventTyp
  {
    UNKNOW = 0,
    SEC_GUARD = 1,
    SEC_MODE_ON = 2,
    SEC_MODE_OFF = 3,
    SEC_RESTART = 4,
    SEC_TEST = 5,
    SEC_TEST_DIRECT = 6,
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
