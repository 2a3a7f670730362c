namespace SharpLib
{
  /// <summary>Из сокета приняты данные</summary>
  public delegate void CoreSocketReadEvent(CoreSocket sender, System.Net.Sockets.Socket sock, byte[] buffer);
}
