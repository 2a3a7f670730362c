namespace SharpLib
{
  /// <summary>
  /// Client types a controller exchanges with; several variants carry their network index in the
  /// name.
  /// </summary>
  public enum MsrvConfigIdClient
  {
    /// <summary>Не определен </summary>
    Unknow = 0x00,

    /// <summary>Мини-ЦПС </summary>
    Cdma = 0x01,

    /// <summary>GSM-ЦПС </summary>
    Gsm = 0x02,

    /// <summary>ЦПН по протоколу Мираж</summary>
    PcnAlmevia = 0x03,

    /// <summary>ЦПН по протоколу Сибирь</summary>
    PcnSibir = 0x04,

    /// <summary>Устройство конфигурации по протоколу Мираж</summary>
    CfgAlmevia = 0x05,

    /// <summary>Устройство конфигурации по протоколу Сибирь</summary>
    CfgSibir = 0x06,

    /// <summary>Ethernet модуль</summary>
    Ethernet = 0x07,

    /// <summary>Фрейм- ретранслятор</summary>
    Stm = 0x08,

    /// <summary>GSM-ЦПС №1 </summary>
    Gsm_1 = 0x09,

    /// <summary>GSM-ЦПС №2 </summary>
    Gsm_2 = 0x0A,

    /// <summary>CDMA-ЦПС №1 </summary>
    Cdma_1 = 0x0B,

    /// <summary>CDMA-ЦПС №2 </summary>
    Cdma_2 = 0x0C,

    /// <summary>устройство конфигурации по USB</summary>
    Usb = 0x0D
  }
}
