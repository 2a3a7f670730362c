// Stand-in for the monitoring server's device port: a console server on 127.0.0.1.
// Usage: dotnet run --project stubs/DevicePort [port]   (default 14005, the settings' default)
using System;
using System.Threading;

namespace DevicePort
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14005;

            DevicePortServer server = new DevicePortServer();
            server.Line += Console.WriteLine;
            server.Start(port);

            Console.WriteLine("Порт приборов: 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
