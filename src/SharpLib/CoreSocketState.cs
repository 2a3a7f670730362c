namespace SharpLib
{
  /// <summary>
  /// Channel lifecycle. Closed is zero, so a new channel starts Closed; Opening and Closing are
  /// transitional states.
  /// </summary>
  public enum CoreSocketState
  {
    /// <summary>Неинициализировался/закрыт</summary>
    Closed, 

    /// <summary>Открыт и находится в рабочем состоянии/установленное</summary>
    Opened,

    /// <summary>Канал инициализирован как сервер и ждет входящего подключения</summary>
    Listen,

    /// <summary>Канал устанавливается</summary>
    Opening,

    /// <summary>Закрывается канал</summary>
    Closing
  }
}
