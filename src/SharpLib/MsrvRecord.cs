/*
 * Base type for one record of a records subpacket: each subclass passes its MsrvRecordTyp to the
 * constructor and supplies its own conversion to and from bytes.
 */
namespace SharpLib
{
    /// <summary>
    /// Запись подпакета записей: первый байт - тип, далее поля конкретной записи.
    /// </summary>
    public abstract class MsrvRecord
    {
        private MsrvRecordTyp _typ;

        public MsrvRecordTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        /// <summary>
        /// Reading or assigning Buffer calls the subclass's GetBuffer or SetBuffer each time; this
        /// class stores no bytes itself.
        /// </summary>
        public byte[] Buffer
        {
            get { return GetBuffer(); }
            set { SetBuffer(value); }
        }

        protected MsrvRecord(MsrvRecordTyp typ)
        {
            _typ = typ;
        }

        protected abstract byte[] GetBuffer();

        protected abstract void SetBuffer(byte[] buffer);
    }
}
