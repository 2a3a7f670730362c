/*
 * Subpacket type codes of an МСРВ frame run from 0x01 to 0x0F without gaps; zero has no member.
 */
namespace SharpLib
{
  /// <summary>Тип подпакета кадра протокола МСРВ</summary>
  public enum MsrvSubpacket
  {
    Test = 0x01,
    Auth = 0x02,
    Config = 0x03,
    Diag = 0x04,
    Service = 0x05,
    Record = 0x06,
    Gps = 0x07,
    Event = 0x08,
    Command = 0x09,
    Mftp = 0x0A,
    Info = 0x0B,
    Sync = 0x0C,
    Rmi = 0x0D,
    PostgreSql = 0x0E,
    Close = 0x0F
  }
}
