namespace SharpLib
{
  /// <summary>Каналы связи прибора с сервером</summary>
  public enum AlmeviaChannelTyp
  {
    /// <summary>GPRS, модем 1</summary>
    Gprs_1,

    /// <summary>GPRS, модем 2</summary>
    Gprs_2,

    /// <summary>Ethernet</summary>
    Eth
  }
}
