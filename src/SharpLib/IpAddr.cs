/*
 * Holds an IPv4 address as a 32-bit number with the first octet in the top byte and converts it to
 * and from dotted text. Value is marked XmlIgnore, so XML serialization sees only the Text form.
 */
using System;
using Microsoft.Win32;

using System.Xml.Serialization;

namespace SharpLib
{
	public class IpAddr
	{
		private UInt32 _value;
		
		[XmlIgnore]
		public UInt32 Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public string Text
		{
			get { return ToString(); }
			set { _value = ToIp(value); }
		}

		public IpAddr()
		{
		}

		public IpAddr(string text)
		{
			Text = text;
		}

		public override string ToString()
		{
			return ToText(Value);
		}

		/// <summary>
		/// Accepts commas as separators and the name localhost. Text that does not split into
		/// exactly four parts gives 0. For example, "10,0,0,1" becomes 0x0A000001.
		/// </summary>
		public static UInt32 ToIp(string text)
		{
			text = text.ToLower();
			text = text.Replace(',', '.');
			if (text == "localhost")
			{
				text = "127.0.0.1";
			}

			string[] s = text.Split('.');
			if (s.Length == 4)
			{
				var a = s[0].ToIntEx();
				var b = s[1].ToIntEx();
				var c = s[2].ToIntEx();
				var d = s[3].ToIntEx();
				return Pack(a, b, c, d);
			}
			return 0;
		}

		public static string ToText(UInt32 value)
		{
			Byte a = (byte)(value >> 24);
			Byte b = (byte)(value >> 16);
			Byte c = (byte)(value >> 8);
			Byte d = (byte)(value);

			return String.Format("{0}.{1}.{2}.{3}", a, b, c, d);
		}

		public static UInt32 Pack(int a, int b, int c, int d)
		{
			// The shifted octets are added with no range check on each part.
			return (UInt32)((a << 24) + (b << 16) + (c << 8) + d);
		}
	}
}
