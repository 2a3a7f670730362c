namespace SharpLib
{
  /// <summary>Тип записи в подпакете записей (первый байт записи)</summary>
  public enum MsrvRecordTyp
  {
    Event = 1,
    ContactID = 2,
    Log = 3,
    LogEvent = 4,
    TelemetryFloat = 5,
    TelemetryAdc = 6
  }
}
