namespace SharpLib
{
  /// <summary>Поток вывода запущенной программы</summary>
  public enum Stdout
  {
    /// <summary>Стандартный вывод</summary>
    Output,

    /// <summary>Вывод ошибок</summary>
    Error
  }
}
