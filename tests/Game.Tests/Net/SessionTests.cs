/*
 * Exercises the client session layer over in-memory connections. It covers frame parsing, routing
 * incoming frames to the inactive listener or to code-keyed handlers, outgoing proxy calls, and a
 * full login against a signed server handshake. TestContext stands in for the client context: it
 * runs queued actions at once and hands a connection plus the server's first packet to the
 * callback Connect stored. Frame builds length-prefixed frames to feed into a MemoryConnection,
 * and Payload unpacks what it sent. Handler failures land in the Bugs list while the session keeps
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Client.Net;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using LocalStorage;
using Xunit;
using static Game.Tests.Protocol.ClientTests;

namespace Game.Tests.Net
{
    public class SessionTests
    {
        // Runs queued work at once; Accept plays the connector: handshake out, then the server's
        // first packet in.
        private class TestContext : IClientContextBase
        {
            /// <summary>
            /// Raised by Accept before the first packet is delivered, so the client's own handshake
            /// is already on the connection when the server's packet arrives.
            /// </summary>
            public event Action<IConnection> SendHandshake;
            public Action<IConnection, string, byte[]> Callback;
            public readonly MemoryStorage Storage = new MemoryStorage();
            public string DeviceId => "device-1";
            /// <summary>
            /// Ignores the delay and runs the action synchronously, so anything scheduled happens
            /// inside the call that queued it.
            /// </summary>
            public void Enqueue(Action action, TimeSpan delay) => action();
            /// <summary>
            /// Only stores the callback; no connection exists until a test calls Accept.
            /// </summary>
            public void Connect(string redirect, Action<IConnection, string, byte[]> callback) => Callback = callback;
            public IStorage CreateStorage() => Storage;
            public INotificationContext CreateNotificationContext() => null;
            public LogMaker.Factory CreateLogFactory() => LogMaker.Console;

            public void Accept(MemoryConnection connection, byte[] packet)
            {
                SendHandshake?.Invoke(connection);
                Callback(connection, "server", packet);
            }
        }

        /// <summary>
        /// Collects every reported message, so tests can assert exactly which failures were
        /// reported and how many.
        /// </summary>
        private class Bugs : List<string>, IBugReporter
        {
            public void Report(string message) => Add(message);
        }

        private class TestMediator : MediatorBase
        {
            /// <summary>
            /// The 111 handed to the base shows up in the client handshake, as the login test
            /// checks.
            /// </summary>
            public TestMediator(TestContext context, string rootKey) : base(context, 111, rootKey, (log, type, reader) => null) { }
            public override IInfoService InfoService => null;
            public override IUserBase UserBaseProxy => null;
            public override void Muted(DateTime muteEnd) { }
        }

        private class TestClient : ClientBase
        {
            public TestClient(MediatorBase mediator) : base(mediator) { }
        }

        /// <summary>
        /// Produces a frame of the form varint payload length, code byte, payload. For a 300-byte
        /// payload the head is 0xAC 0x02 followed by the code.
        /// </summary>
        private static byte[] Frame(int code, Action<ByteWriter> write)
        {
            var writer = PacketUtils.PacketWriter();
            write(writer);
            return PacketUtils.MakePacket(code, writer);
        }

        /// <summary>
        /// Splits a sent frame into its code and a reader over the payload. The assertion checks
        /// that the length prefix counts exactly the bytes after the code byte.
        /// </summary>
        private static ByteReader Payload(byte[] frame, out int code)
        {
            var reader = new ByteReader(frame);
            var len = reader.Read7BitEncodedInt();
            code = reader.ReadUInt8();
            Assert.Equal(len, reader.Left);
            return reader;
        }

        [Fact]
        public void ParseTakesWholeFramesAndWaitsOnCutOnes()
        {
            var payload = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var big = Frame(16, w => w.WriteBytes(payload));
            var small = Frame(7, w => w.WriteUInt8(42));
            Assert.Equal(new byte[] { 0xAC, 0x02, 16 }, big.Take(3));

            var stream = big.Concat(small).ToArray();
            // The reader stops one byte short of the stream, so the big frame is whole and the
            // small one is cut.
            var reader = new ByteReader(stream, 0, stream.Length - 1);
            Assert.Equal(big, PacketProcessor.Parse(reader));
            // A cut frame returns null and leaves the position at the end of the last whole frame,
            // so the next parse can start over from there.
            Assert.Null(PacketProcessor.Parse(reader));
            Assert.Equal(big.Length, reader.Position);

            // A single byte is not even a complete length prefix. Parse returns null and consumes
            // nothing.
            reader = new ByteReader(stream, 0, 1);
            Assert.Null(PacketProcessor.Parse(reader));
            Assert.Equal(0, reader.Position);

            // A reader placed exactly over the small frame parses it and uses every byte.
            reader = new ByteReader(stream, big.Length, small.Length);
            Assert.Equal(small, PacketProcessor.Parse(reader));
            Assert.Equal(0, reader.Left);
        }

        [Fact]
        public void SessionRoutesFramesByCodeOnceActiveAndSurvivesBadOnes()
        {
            var context = new TestContext();
            var bugs = new Bugs();
            var session = new Session(LogMaker.Console, context, bugs);
            var inactive = new List<int>();
            var feed = new List<string>();
            session.ListenInactivePacket(r => inactive.Add(r.ReadUInt8()));
            session.ListenHandler(19, new ChatEventsHandler(new ChatEventsLogger(feed), LogMaker.Console("chat")));
            session.ListenHandler(7, new BugEventsHandler(new BugEventsLogger(feed), LogMaker.Console("bug")));
            var connection = new MemoryConnection();

            session.Connect(null);
            context.Accept(connection, Frame(1, w => w.WriteUInt8(5)));
            connection.Feed(Frame(19, w => w.WriteUInt8(6)));
            // Before Active is set, both the server's first packet and a code 19 frame go to the
            // inactive listener, and no handler sees them.
            Assert.Equal(new[] { 5, 6 }, inactive);
            Assert.Empty(feed);

            session.Active = true;
            // A chat event frame: method ordinal 1, a method hash, and the argument 250.
            var options = Frame(19, w => { w.Write7BitEncodedInt(1); w.WriteUInt32(4127362812u); w.Write7BitEncodedInt(250); });
            // The frame arrives in two pieces, and nothing is dispatched until the second piece
            // completes it.
            connection.Feed(options.Take(4).ToArray());
            Assert.Empty(feed);
            connection.Feed(options.Skip(4).ToArray());
            Assert.Equal(new[] { "IChatEvents.Options(250)" }, feed);

            // Hash 0 is always taken; a wrong hash and an unknown ordinal fail through the waiter.
            connection.Feed(Frame(19, w => { w.Write7BitEncodedInt(1); w.WriteUInt32(0u); w.Write7BitEncodedInt(9); }));
            // The hash-0 frame is handled as Options(9). This frame and the unknown ordinal after
            // it each add one bug report.
            connection.Feed(Frame(19, w => { w.Write7BitEncodedInt(1); w.WriteUInt32(1u); w.Write7BitEncodedInt(9); }));
            connection.Feed(Frame(19, w => { w.Write7BitEncodedInt(9); }));
            Assert.Equal(new[] { "Process failed WrongHash: Wrong hash", "Process failed Unexpected: Unknown command" }, bugs);

            // BugEventsHandler fails an unknown ordinal through the waiter too; the session goes on with the next frame.
            connection.Feed(Frame(7, w => w.Write7BitEncodedInt(5)).Concat(Frame(7, w => { w.Write7BitEncodedInt(1); w.WriteUInt32(0u); w.WriteString("boom"); })).ToArray());
            // The boom report shows that the second frame in the same chunk was still processed
            // after the first one failed.
            Assert.Equal(new[] { "IChatEvents.Options(250)", "IChatEvents.Options(9)", "IBugEvents.Report(boom)" }, feed);
            // The failed code 7 frame added the third report.
            Assert.Equal(3, bugs.Count);
        }

        [Fact]
        public void InvokeSendsTheCallAsAFrameOfItsKindUntilDisconnected()
        {
            var context = new TestContext();
            var session = new Session(LogMaker.Console, context, new Bugs());
            var disconnected = 0;
            session.Disconnected += () => disconnected++;
            var connection = new MemoryConnection();
            session.Connect(null);
            context.Accept(connection, Frame(1, w => { }));

            // The proxy writes a code 19 frame carrying the target id, method ordinal 1, a method
            // hash and the string argument.
            new ChatProxy(session, ObjectId.None).Message("hi");
            var reader = Payload(connection.Sent.Single(), out var code);
            Assert.Equal(19, code);
            Assert.Equal(ObjectId.None, reader.ReadObjectId());
            Assert.Equal(1, reader.Read7BitEncodedInt());
            Assert.Equal(2285586927u, reader.ReadUInt32());
            Assert.Equal("hi", reader.ReadString());

            // After Disconnect the connection is stopped, Disconnected fires once, and a later
            // call sends nothing more.
            session.Disconnect();
            new ChatProxy(session, ObjectId.None).Message("lost");
            Assert.True(connection.Stopped);
            Assert.Single(connection.Sent);
            Assert.Equal(1, disconnected);
            Assert.False(session.IsConnected);
        }

        /// <summary>
        /// Builds the server's first packet with code 1: the IV length and IV, the server's public
        /// key blob and name, a root signature over exactly those two fields, and the client
        /// settings as JSON. With forge set, one bit of the signature flips so the check must fail.
        /// </summary>
        private static byte[] ServerHandshake(RSA root, RSA server, byte[] iv, bool forge)
        {
            var writer = PacketUtils.PacketWriter();
            writer.WriteInt8(iv.Length);
            writer.WriteBytes(iv);
            // The signed region starts here, so the IV is outside it.
            var keyFrom = writer.Position;
            writer.WriteBytesWithLen(((RSACryptoServiceProvider)server).ExportCspBlob(false));
            writer.WriteString("test server");
            var hash = SHA1.HashData(writer.Data.AsSpan(keyFrom, writer.Position - keyFrom));
            var sign = root.SignHash(hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            if (forge)
                sign[0] ^= 1;
            writer.WriteBytesWithLen(sign);
            writer.WriteString("{\"shop\": 1}");
            return PacketUtils.MakePacket(1, writer);
        }

        [Fact]
        public void LoginChecksTheServerKeyThenAuthenticatesAndStoresTheToken()
        {
            // Root signs the server key, and root's base64 public blob is the key the mediator
            // checks that signature against.
            using var root = new RSACryptoServiceProvider(1024);
            using var server = new RSACryptoServiceProvider(1024);
            var rootKey = Convert.ToBase64String(root.ExportCspBlob(false));
            var iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var context = new TestContext();
            var mediator = new TestMediator(context, rootKey);
            var client = new TestClient(mediator);
            var results = new List<AuthResult>();
            mediator.Auth.Authed += results.Add;

            // A key whose signature fails is refused before any credentials go out.
            client.Enter();
            var forged = new MemoryConnection();
            context.Accept(forged, ServerHandshake(root, server, iv, true));
            Assert.Equal(new[] { AuthResult.ConnectionFailure }, results);
            Assert.False(client.HasConnection);
            // Only the client handshake went out before the refusal; no credentials followed.
            Assert.Single(forged.Sent);

            results.Clear();
            client.Enter();
            var connection = new MemoryConnection();
            context.Accept(connection, ServerHandshake(root, server, iv, false));
            // Sent[0] is the client handshake: a fixed int, then the 111 given to the mediator.
            var hello = Payload(connection.Sent[0], out var code);
            Assert.Equal((int)PacketId.Handshake, code);
            Assert.Equal(96991763, hello.ReadInt32());
            Assert.Equal(111, hello.Read7BitEncodedInt());
            // The JSON settings from the server packet are readable through ClientSettings.
            Assert.Equal(1L, Convert.ToInt64(mediator.ClientSettings("shop")));

            var auth = Payload(connection.Sent[1], out code);
            // The auth packet starts with a session key encrypted to the server's RSA key with
            // OAEP padding. The credentials that follow are encrypted with that session key and
            // the server's IV.
            var authKey = server.Decrypt(auth.ReadBytesWithLen(), true);
            var credentials = Crypt.Decrypt(authKey, iv, new ByteView(auth.ReadBytesWithLen())).ReadAuthData();
            Assert.Equal(UserCredentialsType.DeviceId, credentials.Type);
            Assert.Equal("device-1", System.Text.Encoding.UTF8.GetString(credentials.Data));
            // The session stays inactive until the auth reply arrives.
            Assert.False(client.SessionActive);

            // The reply carries the user id, the result, token bytes and credential types, sealed
            // with the same session key and IV and sent as code 3.
            var reply = ThisThread.Writer();
            reply.WriteObjectId(new ObjectId(77));
            reply.WriteUInt8((int)AuthResult.Success);
            reply.WriteBytesWithLen(new byte[] { 9, 8 });
            reply.WriteInt32SWithLen(new[] { (int)UserCredentialsType.DeviceId });
            var sealedReply = Crypt.Encrypt(authKey, iv, reply);
            connection.Feed(Frame(3, w => w.WriteBytes(sealedReply)));

            Assert.Equal(new[] { AuthResult.Success }, results);
            Assert.True(client.SessionActive);
            Assert.Equal(new ObjectId(77), mediator.Auth.User);
            // Stored credentials hold the user id as a long, followed by the token bytes.
            var stored = new ByteReader(context.Storage.Entries["Credentials"]);
            Assert.Equal(77L, stored.ReadInt64());
            Assert.Equal(new byte[] { 9, 8 }, stored.ReadBytesWithLen());

            // Account calls go out on kind 3 and their answers come back through code 3.
            var friends = new List<KeyValuePair<string, ObjectId>>();
            mediator.Auth.FindFriends(UserCredentialsType.Facebook, new[] { "f1" }, friends.AddRange);
            var find = Payload(connection.Sent[2], out code);
            Assert.Equal(3, code);
            find.ReadObjectId();
            // The account call uses ordinal 4.
            Assert.Equal(4, find.Read7BitEncodedInt());
            connection.Feed(Frame(3, w =>
            {
                // The answer uses ordinal 5 and hash 0, which is always accepted, followed by the
                // fields that carry the single f1 match.
                w.Write7BitEncodedInt(5);
                w.WriteUInt32(0u);
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(1);
                w.WriteString("f1");
                w.WriteObjectId(new ObjectId(5));
            }));
            Assert.Equal(new ObjectId(5), friends.Single(f => f.Key == "f1").Value);
        }
    }
}
