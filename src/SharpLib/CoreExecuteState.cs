namespace SharpLib
{
  /// <summary>Опрашивается ли модуль потоком CoreExecute</summary>
  public enum CoreExecuteState
  {
    Sleep = 0,
    Active = 1
  }
}
