// Backend stand-in: console entry that serves the studio's backend in memory on http://127.0.0.1:3000/.
using System;
using System.Threading;

namespace Server
{
    internal static class Program
    {
        private static void Main()
        {
            new BackendServer().Start();
            Console.WriteLine("Backend stand-in listening on http://127.0.0.1:3000/ (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
