namespace SharpLib
{
  /// <summary>Вид значка кнопки-переключателя CheckButton</summary>
  public enum CheckButtonView
  {
    /// <summary>Квадрат с плюсом или минусом</summary>
    Square,

    /// <summary>Круг с плюсом или минусом</summary>
    Circle
  }
}
