namespace SharpLib
{
  /// <summary>Операция главного меню приложения</summary>
  public enum MainMenuOperation
  {
    /// <summary>Выход из приложения</summary>
    Exit,
    
    /// <summary>Запуск алгоритма автотеста</summary>
    AutotestStart,

    /// <summary>Остановка алгоритма автотеста</summary>
    AutotestStop,

    /// <summary>Меню конфигурирования приложения</summary>
    Config,

    /// <summary>Открыть окно програмного обеспечения</summary>
    About
  }
}
