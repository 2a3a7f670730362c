namespace SharpLib
{
  /// <summary>
  /// Selects which configuration item a message carries.
  /// </summary>
  public enum MsrvConfigId
  {
    /// <summary>Тип клиента, с которым производится обмен</summary>
    TypClient = 0x01,

    /// <summary>Номер сетей, через которые будет выполняться соединение</summary>
    NumNetwork = 0x02,

    /// <summary>Конфигурируемые каналы</summary>
    Channel = 0x03
  }
}
