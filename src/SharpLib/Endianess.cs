namespace SharpLib
{
  /// <summary>Представление последовательностей байтов, слов и двойных слов</summary>
  public enum Endianess
  {
    /// <summary>Младший байт имеет малый адрес (Intel-совместимый порядок)</summary>
    Little = 0,

    /// <summary>Младший байт имеет больший адрес</summary>
    Big = 1
  }
}
