using System;
using System.Net;

namespace SharpLib
{
    /// <summary>
	/// Адрес на IP-сети
	/// </summary>
	public class CoreNetworkAddr
	{
		private CoreIpAddr _ip;
		private int _port;

		/// <summary>
		/// IP
		/// </summary>
		public CoreIpAddr Ip
		{
			get { return _ip; }
            set { _ip = value; }
		}

		/// <summary>
		/// Порт
		/// </summary>
		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
		public CoreNetworkAddr()
		{
            _ip = CoreIpAddr.Localhost;
			_port = 0;
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
		public CoreNetworkAddr(int port)
			: this()
		{
			_port = port;
		}

		/// <summary>
		/// Создание объекта
		/// </summary>
		public CoreNetworkAddr(UInt32 ip, int port)
		{
            _ip = new CoreIpAddr(ip);
			_port = port;
		}

        /// <summary>
        /// Преобразование в строку
        /// </summary>
        public override string ToString()
        {
            // Ip must not be null here or in ToEndPointEx, since both read Ip.Value.
            return ToString(Ip.Value, Port);
        }

        /// <summary>
        /// Преобразование в строку
        /// </summary>
        static public string ToString(UInt32 ip, int port)
        {
            return string.Format("{0}:{1}", CoreIpAddr.ToText(ip), port);
        }
    }

    /// <summary>
	/// Методы расширения для класса
	/// </summary>
	static public class CoreNetworkExtension
    {
        public static UInt32 ToIpv4Ex(this IPAddress value)
        {
            return ExtensionBuffer.GetByte32Ex(value.GetAddressBytes(), 0, Endianess.Big);
        }

        public static EndPoint ToEndPointEx(this CoreNetworkAddr value)
        {
            // IPAddress(long) takes the first octet from the lowest byte, so the big-endian value
            // in Ip.Value goes through SwitchOrderEx before it is passed in.
            IPAddress ip = new IPAddress(value.Ip.Value.SwitchOrderEx());
            int port = value.Port;
            return new IPEndPoint(ip, port);
        }

        public static CoreNetworkAddr ToCoreNetworkAddrEx(this EndPoint value)
        {
            // Only IPEndPoint is accepted; any other EndPoint throws InvalidCastException here.
            IPEndPoint endPoint = (IPEndPoint)value;

            UInt32 ip = endPoint.Address.ToIpv4Ex();
            // IPEndPoint keeps Port within 0..65535, so the UInt16 cast loses nothing.
            UInt16 port = (UInt16)endPoint.Port;

            return new CoreNetworkAddr(ip, port);
        }
    }
}
