/*
 * Tests of the client's WebSocket and plain TCP connections against a real loopback listener
 * standing in for the server. Each test listens on port 0, points a context or a connection at the
 * chosen port, and plays the server's side by hand with raw handshake replies, frames and packets,
 * either on a background task or on the test thread. It then checks what the client writes back
 * and which events it raises. Frames are built and read byte by byte, so the asserts pin the exact
 * wire format. Every wait has a timeout, so a silent client fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Net;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using Unity.Net;
using Xunit;

namespace Game.Tests.Net
{
    public class WebSocketConnectionTests
    {
        private class WsContext : ClientContextBase
        {
            public WsContext(int port)
                : base(LogMaker.Console, new[] { "127.0.0.1" }, new[] { new KeyValuePair<int, string>(port, "ws") }, false) { }

            public WsContext(params KeyValuePair<int, string>[] portProtocolPairs)
                : base(LogMaker.Console, new[] { "127.0.0.1" }, portProtocolPairs, false) { }

            /// <summary>
            /// Runs the action at once, whatever the delay, so anything the context schedules
            /// happens inline on the thread that scheduled it.
            /// </summary>
            public override void Enqueue(Action action, TimeSpan delay) => action();
            public override string Render(INotification notification) => null;
        }

        // The test's own server end: reads the Upgrade request and answers 101 with the accept
        // worked out from the client's key (or from another key when told to lie), with the given
        // bytes in the same write.
        private static NetworkStream Accept(TcpListener listener, bool badAccept, byte[] after = null)
        {
            // The 5 s read timeout makes a client that never finishes its request throw here
            // instead of blocking the server task for good.
            var stream = new NetworkStream(listener.AcceptSocket(), true) { ReadTimeout = 5000 };
            var request = new StringBuilder();
            // Reads one byte at a time up to the blank line that ends the HTTP headers, so no byte
            // the client sends after the request is consumed here.
            while (!request.ToString().EndsWith("\r\n\r\n"))
                request.Append((char)stream.ReadByte());
            // Substring(18) skips the 18 characters of "Sec-WebSocket-Key:", and Trim drops the
            // space after the colon.
            var key = request.ToString().Split("\r\n").First(l => l.StartsWith("Sec-WebSocket-Key:")).Substring(18).Trim();
            // The accept is the base64 of SHA-1 over the key followed by the handshake's fixed
            // GUID. With badAccept, "x" is hashed in place of the key, so the value cannot match
            // the one the client expects.
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes((badAccept ? "x" : key) + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            // The 101 response and any extra bytes go out in one write, so a test can put a frame
            // right behind the handshake answer.
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n").Concat(after ?? new byte[0]).ToArray());
            return stream;
        }

        private static void Write(NetworkStream stream, params byte[][] parts)
        {
            foreach (var part in parts)
                stream.Write(part, 0, part.Length);
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var data = new byte[count];
            // Stream.Read may return fewer bytes than asked, so this loops until all count bytes
            // are in.
            for (int n = 0; n < count; )
                n += stream.Read(data, n, count - n);
            return data;
        }

        // A short client frame: [FIN|opcode][mask|len][key][masked payload].
        private static (int opcode, byte[] payload) ReadClientFrame(NetworkStream stream)
        {
            var head = Read(stream, 2);
            // A client frame must be masked, and the top bit of the second byte is the mask flag.
            Assert.Equal(0x80, head[1] & 0x80);
            var key = Read(stream, 4);
            // Only lengths under 126 fit the 7-bit field read here. Each payload byte is XORed
            // with key byte i mod 4 to unmask it.
            var payload = Read(stream, head[1] & 0x7F).Select((b, i) => (byte)(b ^ key[i & 3])).ToArray();
            // The low four bits of the first byte are the opcode: 2 is binary, 8 is close, 10 is
            // pong.
            return (head[0] & 0x0F, payload);
        }

        /// <summary>
        /// Builds the bytes of a packet with the given code carrying one string, for comparison
        /// with what the client sends or passes on.
        /// </summary>
        private static byte[] Packet(int code, string text)
        {
            var writer = PacketUtils.PacketWriter();
            writer.WriteString(text);
            return PacketUtils.MakePacket(code, writer);
        }

        /// <summary>
        /// On a ws endpoint the client handshakes, sends its first packet in a binary frame,
        /// answers a ping in the middle of a fragmented message, joins the fragments into one
        /// packet and sends a close when it stops receiving.
        /// </summary>
        [Fact]
        public async Task WsEndpointConnectsThroughHandshakeAndCarriesPackets()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The context is pointed at the port the OS picked for the listener.
            var context = new WsContext(((IPEndPoint)listener.LocalEndpoint).Port);
            var server = Task.Run(() =>
            {
                using var stream = Accept(listener, false);
                var first = ReadClientFrame(stream);
                Assert.Equal(2, first.opcode);
                // The single frame must carry exactly the packet the SendHandshake handler below
                // writes: code 3 with "hello".
                Assert.Equal(Packet(3, "hello"), PacketProcessor.Parse(new ByteReader(first.payload)));
                // A ping, then the answer packet cut across two frames.
                var answer = Packet(3, "welcome");
                // 0x89 is FIN plus ping with payload "hi". 0x02 without FIN opens a binary message
                // holding the answer's first three bytes. 0x80 is FIN with opcode 0, the
                // continuation that carries the rest. The pong must come back while the message is
                // still half done.
                Write(stream, new byte[] { 0x89, 2, (byte)'h', (byte)'i' },
                    new byte[] { 0x02, 3 }, answer.Take(3).ToArray(),
                    new byte[] { 0x80, (byte)(answer.Length - 3) }, answer.Skip(3).ToArray());
                var pong = ReadClientFrame(stream);
                Assert.Equal((10, "hi"), (pong.opcode, Encoding.ASCII.GetString(pong.payload)));
                var close = ReadClientFrame(stream);
                Assert.Equal(8, close.opcode);
            });
            var connected = new TaskCompletionSource<(IConnection, byte[])>();
            // What this handler sends is the first packet the server end reads.
            context.SendHandshake += connection =>
            {
                var writer = PacketUtils.PacketWriter();
                writer.WriteString("hello");
                connection.SendPacket(3, writer);
            };
            ((IClientContextBase)context).Connect(null, (connection, host, packet) => connected.SetResult((connection, packet)));

            // The first packet arrives whole, so it equals the two fragments joined.
            var (conn, first) = await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(Packet(3, "welcome"), first);
            // Stopping makes the client send the close frame that the server task's last read
            // waits for.
            conn.StopReceiving();
            await server.WaitAsync(TimeSpan.FromSeconds(5));
            listener.Stop();
        }

        /// <summary>
        /// With two plain tcp ports the client opens both connections, and the one that does not
        /// win is closed by the client while the winner stays open.
        /// </summary>
        [Fact]
        public async Task ConnectionsThatLoseTheHandshakeAreClosed()
        {
            // Two port pairs make two address groups; both connect and both are answered.
            var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
            foreach (var listener in listeners)
                listener.Start();
            // Protocol "tcp" is given for both ports, so the server ends read no Upgrade request
            // and get the handshake packet directly.
            var context = new WsContext(listeners.Select(l => new KeyValuePair<int, string>(((IPEndPoint)l.LocalEndpoint).Port, "tcp")).ToArray());
            context.SendHandshake += connection => connection.SendPacket(3, PacketUtils.PacketWriter());
            var connected = new TaskCompletionSource<IConnection>();
            ((IClientContextBase)context).Connect(null, (connection, host, packet) => connected.SetResult(connection));
            // Both ends are accepted before either replies, so both connections are open when the
            // answers race.
            var servers = listeners.Select(l => l.AcceptSocket()).ToArray();
            foreach (var server in servers)
            {
                server.ReceiveTimeout = 5000;
                // Each end must receive the handshake packet's bytes, which shows that both
                // connections are live before any reply.
                Assert.True(server.Receive(new byte[16]) > 0);
            }
            foreach (var server in servers)
                server.Send(Packet(3, "welcome"));

            var winner = await connected.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The winner's remote port equals the local port of the server socket it talked to,
            // which picks out that end.
            var won = servers.Single(s => ((IPEndPoint)s.LocalEndPoint).Port == winner.RemoteEndPoint.Port);
            // The client sends nothing more, so the loser's end turns readable only by being closed.
            Assert.True(servers.Single(s => s != won).Poll(5000000, SelectMode.SelectRead));
            // The winner's end gets neither data nor a close within 0.2 s.
            Assert.False(won.Poll(200000, SelectMode.SelectRead));
            winner.StopReceiving();
            foreach (var server in servers)
                server.Close();
            foreach (var listener in listeners)
                listener.Stop();
        }

        /// <summary>
        /// A 101 whose accept does not match the key closes the connection without passing on the
        /// frame that arrived with it.
        /// </summary>
        [Fact]
        public void WrongAcceptIsRefused()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect((IPEndPoint)listener.LocalEndpoint);
            var ws = new WebSocketConnection(LogMaker.Console, new ThreadedConnection(LogMaker.Console, socket), false, true);
            var closed = new ManualResetEventSlim();
            var received = false;
            ws.Data += reader => received = true;
            ws.Closed += closed.Set;
            ws.Start();
            ws.SendPacket(3, PacketUtils.PacketWriter());

            var packet = Packet(3, "welcome");
            // Behind the bad accept comes a whole binary frame (0x82 is FIN plus binary) holding a
            // packet, in the same write, so the frame is already there when the accept is checked.
            using var stream = Accept(listener, true, new byte[] { 0x82, (byte)packet.Length }.Concat(packet).ToArray());

            // Closed must fire within 5 s and Data never, so the frame that came with the bad
            // accept was dropped, not parsed.
            Assert.True(closed.Wait(5000));
            Assert.False(received);
            listener.Stop();
        }
    }
}
