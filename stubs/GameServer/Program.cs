// Stands in for the game's server: a console program on 127.0.0.1 that lets the client's code log
// in, enter and play, reusing the project's own wire and model code.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5170;
            var keyFile = Server.DefaultKeyFile;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[++i]);
                else if (args[i] == "--key")
                    keyFile = args[++i];
            }
            var server = new Server(keyFile, Array.IndexOf(args, "--debug-wars") >= 0);
            port = server.Start(port);
            Console.WriteLine("Game server stand-in on 127.0.0.1:{0}, root key {1}", port, keyFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
