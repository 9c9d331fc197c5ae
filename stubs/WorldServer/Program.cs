// The world server's stand-in: starts the server on 127.0.0.1 (port 7777, or the first argument)
// with its data folder (SELVANEX_SERVER_DATA, default ~/.selvanex-server) and runs until killed.
using System;
using System.Threading;

namespace SelvaNexServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : Server.DefaultPort;
            string folder = Store.DefaultFolder();
            var server = new Server(port, folder);
            server.Start();
            Console.WriteLine("Servidor do mundo em 127.0.0.1:" + server.Port + " (dados em " + folder + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
