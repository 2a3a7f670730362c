/*
 * Holds an IPv4 address as a uint with the first octet in the top byte, and converts it to and
 * from dotted text. XML serialization writes the Text form, because Value is marked XmlIgnore.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    public class CoreIpAddr
    {
        //---------------------------------------
        // vars
        //---------------------------------------

        private uint _value;

        [XmlIgnore]
        public uint Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Text
        {
            get { return ToString(); }
            set { _value = ToIp(value); }
        }

        public static CoreIpAddr Localhost
        {
            // Builds a new instance on each read.
            get { return new CoreIpAddr("localhost"); }
        }

        //---------------------------------------
        // init
        //---------------------------------------

        public CoreIpAddr()
        {
        }

        public CoreIpAddr(string text)
        {
            Text = text;
        }

        public CoreIpAddr(uint ip)
        {
            Value = ip;
        }

        public override string ToString()
        {
            return ToText(Value);
        }

        public static uint ToIp(string text)
        {
            text = text.ToLower();
            text = text.Replace(',', '.');

            if (text == "localhost") text = "127.0.0.1";

            string[] bytes = text.Split(new[] { '.' });
            if (bytes.Length == 4)
            {
                int a = bytes[0].ToIntEx();
                int b = bytes[1].ToIntEx();
                int c = bytes[2].ToIntEx();
                int d = bytes[3].ToIntEx();

                return Pack(a, b, c, d);
            }
            return 0;
        }

        public static string ToText(uint value)
        {
            var a = (byte)(value >> 24);
            var b = (byte)(value >> 16);
            var c = (byte)(value >> 8);
            var d = (byte)(value >> 0);

            string s = string.Format("{0}.{1}.{2}.{3}", a, b, c, d);

            return s;
        }

        public static uint Pack(int a, int b, int c, int d)
        {
            // Example: Pack(192, 168, 1, 10) gives 0xC0A8010A; 192 << 24 overflows int to a
            // negative number, but the uint cast keeps the intended bits.
            return (uint)((a << 24) + (b << 16) + (c << 8) + (int)(d << 0));
        }
    }
}
