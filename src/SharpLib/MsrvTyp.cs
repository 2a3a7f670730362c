namespace SharpLib
{
  /// <summary>Тип кадра протокола МСРВ (байт 3 кадра)</summary>
  public enum MsrvTyp
  {
    /// <summary>Запрос</summary>
    Req = 0x01,

    /// <summary>Подтверждение</summary>
    Ack = 0x02,

    /// <summary>Запрос без подтверждения</summary>
    Async = 0x03
  }
}
