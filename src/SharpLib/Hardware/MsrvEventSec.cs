namespace SharpLib.Hardware
{
  /// <summary>Подтипы событий охранной группы (MsrvEventTyp.SEC_GUARD) в событиях клиента</summary>
  public enum MsrvEventSec
  {
    TAMPER_ALARM = 1,
    TAMPER_NORM = 2
  }
}
