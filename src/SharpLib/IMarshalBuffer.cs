namespace SharpLib
{
  /// <summary>
  /// Implemented by messages that turn into a byte buffer and back.
  /// </summary>
  public interface IMarshalBuffer
  {
    /// <summary>Получить сообщение в буфере</summary>
    byte[] ToBuffer();
    
    /// <summary>Принять буфер и разобрать сообщение</summary>
    /// <param name="buffer">Входной буфер</param>
    void FromBuffer(byte[] buffer);
  }
}
