namespace SharpLib
{
  /// <summary>
  /// Network index counting from zero; -1 marks an unset value.
  /// </summary>
  public enum MsrvConfigIdNetwork
  {
    /// <summary>не определен </summary>
    Unknow = -1,

    /// <summary>Сеть №1</summary>
    Network_1 = 0,

    /// <summary>Сеть №2</summary>
    Network_2 = 1
  }
}
