namespace SharpLib
{
  /// <summary>Коды ошибок использования файлов</summary>
  public enum FileError
  {
    /// <summary>Неизвестная ошибка</summary>
    Unknow = -1,
    
    /// <summary>Ошибки нет</summary>
    None = 0,

    /// <summary>Неправильный формат</summary>
    WrongFormat = 1,

    /// <summary>Файл не найден</summary>
    FileNotFound = 2,

    /// <summary>Каталог не найден</summary>
    DirNotFound = 3,

    /// <summary>Иное исключение ввода-вывода</summary>
    IoException = 4
  }
}
