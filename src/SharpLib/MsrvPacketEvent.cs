namespace SharpLib
{
  /// <summary>Принят пакет МСРВ, который протокол передает дальше</summary>
  public delegate void MsrvPacketEvent(object sender, MsrvPacket packet);
}
