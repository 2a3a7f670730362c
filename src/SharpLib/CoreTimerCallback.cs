namespace SharpLib
{
  /// <summary>
  /// Обработчик срабатывания таймера; возвращает задержку до следующего срабатывания, мс.
  /// </summary>
  public delegate int CoreTimerCallback(CoreTimer sender, object data);
}
