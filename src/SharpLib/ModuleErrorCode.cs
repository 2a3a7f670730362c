namespace SharpLib
{
  /// <summary>Коды ошибок, возникающих в модулях</summary>
  public enum ModuleErrorCode
  {
    /// <summary>Нет ошибки</summary>
    None = 0,

    /// <summary>Ошибка</summary>
    Exception = 1,

    /// <summary>Доступ закрыт/канал занят</summary>
    AccessDenied = 50,

    /// <summary>Ошибочные параметры</summary>
    WrongParam = 51,

    /// <summary>Ошибочный параметр - порт доступа</summary>
    WrongPortName = 52,

    /// <summary>Порт не был ещё открыт</summary>
    NotOpened = 53,

    /// <summary>Порт уже был открыт</summary>
    AlreadyOpen = 54,

    /// <summary>Указанный порт не существует</summary>
    PortNotPresent = 55,

    /// <summary>Пытаемся писать в закрытый порт</summary>
    SendToClosed = 56,

    /// <summary>Ошибка отправления - запись в порт</summary>
    SendError = 57,

    /// <summary>Буфер не задан</summary>
    BufferIsNull = 58,

    /// <summary>Таймаут - истек предел ожидания</summary>
    Timeout = 59,

    /// <summary>Прервано системой</summary>
    Interrupted = 60
  }
}
