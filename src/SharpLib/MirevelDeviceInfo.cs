/*
 * Describes one device kind by numeric code, type and display text. Code and type are fixed at
 * construction; the description can change and is what ToString returns. The second constructor
 * copies a looked-up entry.
 */
using System;

namespace SharpLib
{
    public class MirevelDeviceInfo
    {
        private int _code;

        private MirevelDeviceTyp _typ;

        private string _desc;


        public int Code
        {
            get { return _code; }
        }

        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
        }

        /// <summary>
        /// The only mutable member; changing it also changes the ToString output.
        /// </summary>
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        
        public MirevelDeviceInfo(int code, MirevelDeviceTyp typ, string desc)
        {
            _code = code;
            _typ = typ;
            _desc = desc;
        }

        /// <summary>
        /// Copies code, type and description from the entry MirevelDevices.IndexOf returns. A null
        /// entry throws NullReferenceException.
        /// </summary>
        public MirevelDeviceInfo(MirevelDeviceTyp typ)
        {
            MirevelDeviceInfo x = MirevelDevices.IndexOf(typ);

            _code = x.Code;
            _typ = x.Typ;
            _desc = x.Desc;
        }

        public override string ToString()
        {
            return _desc;
        }
    }
}
