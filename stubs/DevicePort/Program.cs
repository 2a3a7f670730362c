// Stand-in for the monitoring server's device port: a console server on 127.0.0.1.
// Usage: dotnet run --project stubs/DevicePort [port [portCli]]   (default 14005 and 5000, the
// settings' Port and PortCli);
// a console line "cmd ADR CODE [hex data]" sends a command request to every connected controller.
using System;
using System.Threading;

using SharpLib;

namespace DevicePort
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14005;
            int portCli = args.Length > 1 ? int.Parse(args[1]) : 5000;

            DevicePortServer server = new DevicePortServer();
            server.Line += Console.WriteLine;
            server.Start(port, portCli);

            Console.WriteLine("Порт приборов: 127.0.0.1:{0}, порт клиентов: 127.0.0.1:{1}", server.Port, server.PortCli);

            // Строка "cmd ADR CODE [hex data]": запрос команды на все открытые соединения;
            // CODE - число или имя MsrvCommandCode.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                byte adr;
                MsrvCommandCode code;
                if (words.Length < 3 || words[0] != "cmd" || !byte.TryParse(words[1], out adr) || !Enum.TryParse(words[2], out code))
                {
                    Console.WriteLine("cmd ADR CODE [hex data]");
                    continue;
                }
                server.SendCommand(adr, (byte)code, words.Length > 3 ? words[3].ToAsciiBufferEx() : null);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
