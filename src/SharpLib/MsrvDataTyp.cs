namespace SharpLib
{
  /// <summary>
  /// Data type tag for a protocol payload; sizes are in the comments.
  /// </summary>
  public enum MsrvDataTyp
  {
    /// <summary>Нет данных</summary>
    None = 0,

    /// <summary>Целочисленный код </summary>
    IntegerData = 1,

    /// <summary>Число с плавающей точкой (float)</summary>
    FloatData = 2,

    /// <summary>Текстовая строка </summary>
    StringData = 3,
    
    /// <summary>Массив 1000 байт </summary>
    Hex1000 = 4,

    /// <summary>Структура, состоящая из числа и массива байт </summary>
    IntHex = 5,

    /// <summary>Массив 4 int и 26 байт </summary>
    Param = 6,

    /// <summary>Любой массив байт </summary>
    CustomData = 7,
    
    /// <summary>Массив 2048 байт </summary>
    StrelecData = 8,

    /// <summary>Массив 33 байта </summary>
    TelemData = 9,

    /// <summary>Тип данных ошибка </summary>
    Error = 15
  }
}
