using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using BelriNex.Client.Net;
using Client.Net;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using LocalStorage;
using Xunit;

namespace Game.Tests.Start
{
    public class ServerTests
    {
        // The client's own code over TCP to the server stand-in, with a queue the test runs.
        private class TcpContext : IClientContext, IConnectorContext, INotificationContext, IStorage
        {
            private readonly Connector _connector;
            private readonly List<KeyValuePair<DateTime, Action>> _queue = new List<KeyValuePair<DateTime, Action>>();
            private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();
            public event Action<IConnection> SendHandshake;

            public TcpContext(int port, string rootKey)
            {
                RootKey = rootKey;
                _connector = new Connector(LogMaker.Console, new[] { "127.0.0.1" }, new[] { new KeyValuePair<int, string>(port, "tcp") }, this);
            }

            public string RootKey { get; }
            public int Platform => 0;
            public string DataFolder => Path.GetTempPath();
            public string DeviceId => "device-1";
            public bool Local => false;

            public void Enqueue(Action action, TimeSpan delay)
            {
                lock (_queue) _queue.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + delay, action));
            }

            public void RunUntil(Func<bool> done)
            {
                var watch = Stopwatch.StartNew();
                while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Action next = null;
                    lock (_queue)
                    {
                        var index = _queue.FindIndex(p => p.Key <= DateTime.UtcNow);
                        if (index >= 0)
                        {
                            next = _queue[index].Value;
                            _queue.RemoveAt(index);
                        }
                    }
                    if (next != null) next(); else System.Threading.Thread.Sleep(5);
                }
            }

            public void Connect(string redirect, Action<IConnection, string, byte[]> callback) => _connector.Connect(c => SendHandshake?.Invoke(c), callback);
            public IConnection CreateConnection(Uri uri, Socket socket) => new ThreadedConnection(LogMaker.Console, socket);
            public byte[] ParseHandshake(ByteReader reader) => PacketProcessor.Parse(reader);
            public IStorage CreateStorage() => this;
            public INotificationContext CreateNotificationContext() => this;
            public LogMaker.Factory CreateLogFactory() => LogMaker.Console;
            public string Add(int id, DateTime when, string text) => text;
            public void Remove(int id) { }
            public string Render(INotification notification) => notification.ToString();
            public void Store(string entry, byte[] data, int offset, int count) => _entries[entry] = data.Skip(offset).Take(count).ToArray();
            public byte[] Load(string entry) => _entries.TryGetValue(entry, out var data) ? data : null;
            public void ListAdd(int list, long id, byte[] data, int offset, int count) { }
            public void ListDelete(int list, long id) { }
            public IEnumerable<ListItem> ListLoad(int list) => Enumerable.Empty<ListItem>();
        }

        [Fact]
        public void TheClientLogsInAndEntersTheCityTheServerSends()
        {
            var keyFile = Path.GetTempFileName();
            File.Delete(keyFile);
            var server = new GameServer.Server(keyFile);
            var port = server.Start(0);
            try
            {
                var context = new TcpContext(port, GameServer.Server.PublicKey(keyFile));
                var client = new BelriNex.Client.Net.Client(context);
                var entered = false;
                client.Entered += () => entered = true;
                client.Enter();
                context.RunUntil(() => entered);
                Assert.True(entered);
                Assert.Equal(new ObjectId(1), client.User.Id);
                Assert.Equal(1, client.User.HqLevel);
            }
            finally
            {
                server.Stop();
                File.Delete(keyFile);
            }
        }
    }
}
