/*
 * Test helpers that take the place of the application's execution loop. Until polls a condition
 * while driving one module, FreePort supplies a port with no listener, and Log collects trace
 * lines for substring checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using SharpLib;

namespace SymeRel.Tests
{
    /// <summary>
    /// Опрос модулей вместо CoreExecute (ему нужно WPF-приложение) и сбор строк журнала.
    /// </summary>
    public static class Poll
    {
        /// <summary>
        /// done is checked first, so a condition that is already true returns at once. Otherwise
        /// the module is polled and the loop sleeps 20 ms per round, returning false once ms is
        /// exceeded. A done that is always false just polls for ms.
        /// </summary>
        public static bool Until(Func<bool> done, int ms, ICoreExecuteModule module = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > ms) return false;
                if (module != null) module.Poll();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Порт, на котором никто не слушает.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the system pick a free port. The listener is stopped before returning,
            // so nothing listens on that port afterwards.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }
    }

    public class Log
    {
        /// <summary>
        /// Every access is locked, since Add can be called from threads other than the test thread
        /// that counts lines.
        /// </summary>
        private readonly List<string> _lines = new List<string>();

        public void Add(string line)
        {
            lock (_lines) _lines.Add(line);
            System.Console.WriteLine(line);
        }

        public void Add(ModuleTraceMessage message)
        {
            Add(message.Format(false));
        }

        public int Count(string part)
        {
            // Counts lines that contain part anywhere, so callers can match a fragment of a longer
            // message.
            lock (_lines) return _lines.Count(x => x.Contains(part));
        }

        public bool Has(string part)
        {
            return Count(part) > 0;
        }
    }
}
