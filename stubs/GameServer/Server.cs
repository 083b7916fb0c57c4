// Stands in for the game's server: the listener on 127.0.0.1 and the root key pair it signs its
// handshake with.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Common.Net;
using Common.Nexus;

namespace GameServer
{
    public sealed class Server
    {
        public const string DefaultKeyFile = "gameserver.key";

        internal readonly RSACryptoServiceProvider RootKey = new RSACryptoServiceProvider();
        internal readonly World World = new World();
        internal readonly LogMaker.Factory LogFactory = LogMaker.Console;
        private TcpListener _listener;

        public Server(string keyFile, bool debugWars = false)
        {
            World.DebugWars = debugWars;
            if (!File.Exists(keyFile))
                File.WriteAllBytes(keyFile, new RSACryptoServiceProvider(2048).ExportCspBlob(true));
            RootKey.ImportCspBlob(File.ReadAllBytes(keyFile));
        }

        /// <summary>
        /// The public half of the key file, as the client's Main.RootKey setting carries it.
        /// </summary>
        public static string PublicKey(string keyFile)
        {
            using (var key = new RSACryptoServiceProvider())
            {
                key.ImportCspBlob(File.ReadAllBytes(keyFile));
                return Convert.ToBase64String(key.ExportCspBlob(false));
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0 takes a free one) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _listener.BeginAcceptSocket(Accepted, null);
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
            World.WarClock.Dispose();
        }

        private void Accepted(IAsyncResult result)
        {
            Socket socket;
            try
            {
                socket = _listener.EndAcceptSocket(result);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
                // Stopped.
                return;
            }
            _listener.BeginAcceptSocket(Accepted, null);
            new Connection(this, new ThreadedConnection(LogFactory, socket)).Start();
        }
    }
}
