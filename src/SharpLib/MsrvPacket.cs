using System;

namespace SharpLib
{
    /// <summary>
    /// Разобранный кадр протокола МСРВ.
    /// </summary>
    public class MsrvPacket
    {
        public MsrvVersion Ver { get; set; }
        public MsrvTyp Typ { get; set; }
        public MsrvSubpacket Sp { get; set; }
        public UInt32 DestId { get; set; }
        public UInt32 SourceId { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Протокол, принявший пакет.
        /// </summary>
        public ProtoBase Sender { get; set; }
    }
}
