/*
 * Opens a synchronous IPv4 TCP connection to RemoteIp and RemotePort, records the local endpoint
 * and starts receiving. On failure it stores the exception message in LastError and returns false
 * instead of throwing.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace SharpLib
{
    public class SocketClient : SocketCustom
    {		
		public SocketClient() : base(false)
		{

		}

        #region SyncClient

        public bool Open()
		{
			if (!IsRunning)
			{
				try
				{
                    WinSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    WinSocket.Connect(RemoteIp.ToIpEx(), RemotePort);

					LocalIp = ((IPEndPoint)WinSocket.LocalEndPoint).Address.ToString();
					LocalPort = ((IPEndPoint)WinSocket.LocalEndPoint).Port;

					IsRunning = true;
					ExecuteReceive(WinSocket);
				}
				catch (SocketException ex)
				{
					LastError = ex.Message;
					return false;
				}
				catch (Exception ex)
				{
					LastError = ex.Message;
					return false;
				}
			}

			// Also reached when already running, so a repeated Open raises OnConnect again without
			// reconnecting.
			RaiseOnConnect(WinSocket);

			return true;
		}

        public void Close()
		{
			if (IsRunning)
			{
				IsRunning = false;
				WinSocket.Disconnect(false);
			}
		}

        public bool Connect(string ip, int port)
        {
            RemoteIp = ip;
            RemotePort = port;

            return Open();
        }

        #endregion
    }
}
