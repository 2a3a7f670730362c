namespace SharpLib
{
  /// <summary>
  /// Channel identifiers used in configuration messages; zero means none.
  /// </summary>
  public enum MsrvConfigIdChannel
  {
    /// <summary>Не определен</summary>
    Unknow = 0x00,

    /// <summary>Канал передачи SMS </summary>
    Sms = 0x01,

    /// <summary>Канал передачи данных </summary>
    Data = 0x02,

    /// <summary>Модемная линия передачи телекомуникационной информации </summary>
    Mi = 0x03,

    /// <summary>Канал передачи данных Ethernet </summary>
    Eth = 0x04,

    /// <summary>Линия интерфейса</summary>
    Stm = 0x05,

    /// <summary>Канал передачи голоса </summary>
    Voice = 0x06,

    /// <summary>По локальному проводу</summary>
    Lcfg = 0x07
  }
}
