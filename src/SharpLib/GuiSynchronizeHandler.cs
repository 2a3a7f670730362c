namespace SharpLib
{
  /// <summary>Делегат для синхронизации задачи</summary>
  /// <param name="data">Пользовательские данные</param>
  public delegate void GuiSynchronizeHandler(object data);
}
