namespace SharpLib
{
  /// <summary>Вид сообщения окна WindowProcess</summary>
  public enum WindowProcessMessageTyp
  {
    /// <summary>Обычный ход работы</summary>
    Blank,

    /// <summary>Этап работы</summary>
    Info,

    /// <summary>Ошибка</summary>
    Error
  }
}
