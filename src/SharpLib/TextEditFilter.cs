namespace SharpLib
{
  /// <summary>Вид ввода поля TextEdit</summary>
  public enum TextEditFilter
  {
    /// <summary>Обычный текст</summary>
    Text,

    /// <summary>Пароль: символы скрыты</summary>
    Password
  }
}
