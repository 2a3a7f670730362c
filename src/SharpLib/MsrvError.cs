namespace SharpLib
{
  /// <summary>Возможные значения ошибок в кадре протокола обмена МСРВ</summary>
  public enum MsrvError
  {
    /// <summary>Ошибки нет</summary>
    Ok = 0,

    /// <summary>Длина кадра протокола указана неправильно</summary>
    ErrorLen = 1,

    /// <summary>Контрольная сумма заголовка кадра протокола неверна</summary>
    CrcHeader = 2,

    /// <summary>Контрольная сумма кадра протокола неверна</summary>
    CrcBody = 3
  }
}
