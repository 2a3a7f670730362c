namespace SharpLib
{
  /// <summary>Делегат для обработки событий главного меню приложения</summary>
  /// <param name="operation">Операция главного меню</param>
  public delegate void MainMenuHandler(MainMenuOperation operation);
}
