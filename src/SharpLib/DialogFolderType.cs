namespace SharpLib
{
  /// <summary>Тип папки</summary>
  public enum DialogFolderType
  {
    /// <summary>Путь указан системной папкой</summary>
    SpecialFolder = 0,

    /// <summary>Путь указан путем</summary>
    Path = 1
  }
}
