namespace SharpLib
{
  /// <summary>Версия протокола МСРВ (байт 2 кадра)</summary>
  public enum MsrvVersion
  {
    /// <summary>Ключ аутентификации зависит от идентификатора прибора</summary>
    Ver_10 = 0x10,

    /// <summary>Ключ аутентификации не зависит от идентификатора прибора</summary>
    Ver_11 = 0x11
  }
}
