namespace SharpLib
{
  /// <summary>Протокол выдает данные для передачи в канал</summary>
  public delegate void ProtoWriteEvent(ProtoBase sender, byte[] data);
}
