namespace SharpLib
{
  /// <summary>Типы приборов; значения совпадают со старыми кодами таблицы device (новый код = 1000 + значение)</summary>
  public enum MirevelDeviceTyp
  {
    Mirag_C4_01 = 1,
    Mirag_M8_01 = 2,
    Mirag_T4_01 = 3,
    Mirag_CDMA = 4,
    Mirag_M4_02 = 5,
    Mirag_M8_02 = 6,
    Mirag_T4_02 = 7,
    Mirag_M4_03 = 8,
    Mirag_M8_03 = 9,
    Mirag_KTS_01 = 10
  }
}
