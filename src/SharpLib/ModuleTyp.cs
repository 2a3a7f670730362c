namespace SharpLib
{
  /// <summary>Типы модулей</summary>
  public enum ModuleTyp
  {
    /// <summary>Неопределен </summary>
    Unknow = 0,

    /// <summary>Базовый тип канала </summary>
    Channel = 100,

    /// <summary>Канал протокола TCP/IP </summary>
    ChannelTcp = 101,

    /// <summary>Канал протокола UDP/IP </summary>
    ChannelUdp = 102,

    /// <summary>Канал подключения USB устройства</summary>
    ChannelUsb = 103,

    /// <summary>Канал подключения COM порта</summary>
    ChannelSerial = 104,

    /// <summary>Канал модема </summary>
    ChannelModem = 105,

    /// <summary>Канал передачи данных </summary>
    ChannelData = 106,

    /// <summary>Канал передачи голоса </summary>
    ChannelVoice = 107,

    /// <summary>Канал передачи SMS</summary>
    ChannelSms = 108,

    /// <summary>Сокет </summary>
    ChannelSocket = 109,

    /// <summary>Базовый тип протокола</summary>
    Proto = 200,

    /// <summary>Протокол MSRV (транспортный)</summary>
    ProtoMsrv = 201,

    /// <summary>Протокол BRMI (транспортный)</summary>
    ProtoBrmi = 202,

    /// <summary>Протокол CID (передача данных для Ademco Contact ID)</summary>
    ProtoCid = 203,

    /// <summary>Протокол MJGS (передача данных для прошивки модуля МрСВ)</summary>
    ProtoMjgs = 204,

    /// <summary>Протокол XMODEM (транспортный)</summary>
    ProtoXmodem = 205,

    /// <summary>Протокол MSCIP (сетевой)</summary>
    ProtDraviLor = 206,

    /// <summary>Базовый тип устройства(например, МРСВ)</summary>
    Device = 300,

    /// <summary>Базовый тип имеет каналы подключения</summary>
    DeviceConnect = 301,

    /// <summary>Менеджер работы через USB</summary>
    DeviceConnectManagerUsb = 302,

    /// <summary>Менеджер работы через TCP</summary>
    DeviceConnectManagerTcp = 303,

    /// <summary>Менеджер работы через протокол PCN</summary>
    DeviceConnectManagerPcn = 304,

    /// <summary>Базовый тип сокет</summary>
    Socket = 400,

    /// <summary>Сокет с типом соединения TCP</summary>
    SocketTcp = 401,

    /// <summary>Сокет с типом соединения UDP</summary>
    SocketUdp = 402,

    /// <summary>Базовый тип плагина</summary>
    Plugin = 500,

    /// <summary>Плагин с типом соединения сокет</summary>
    PluginSocket = 501
  }
}
