namespace SharpLib
{
  /// <summary>Форматы отметки времени в тексте</summary>
  public enum TimeStampFormat
  {
    /// <summary>dd.MM.yyyy HH:mm:ss</summary>
    DateTime,

    /// <summary>yyyy-MM-dd_HH-mm-ss (для имен файлов)</summary>
    Backup,

    /// <summary>yyyyMMdd</summary>
    YYYYMMDD
  }
}
