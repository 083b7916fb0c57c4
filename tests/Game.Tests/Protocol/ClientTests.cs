/*
 * Exercises the network client end to end without sockets. TestContext implements the client's
 * context and connector, MemoryConnection records every packet the client sends and pushes server
 * packets through the normal receive path, and MemoryStorage keeps what the client persists across
 * reconnects within one test. Enter() plays a whole server session in a fixed order: the signed
 * handshake, recovery of the client's session key, an encrypted auth reply, then config, the city
 * and the entered event. Tests pick outgoing calls by their index in Sent. Index 0 is the client
 * handshake, 1 the auth, 2 the Enter call, and later entries are commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using BelriNex.Client.Net;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Common.Net.RPC;
using Common.Geometry;
using GameServer;
using Client.Net;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using LocalStorage;
using Model.Messages;
using Xunit;

namespace Game.Tests.Protocol
{
    public class ClientTests : IDisposable
    {
        // The server's end of the socket: what the client sends is kept, what the test feeds goes
        // through ConnectionBase's receive buffer like received bytes.
        internal class MemoryConnection : ConnectionBase
        {
            /// <summary>
            /// Each entry is a copy of exactly one SendData slice, so a test can parse a single
            /// packet with its own ByteReader.
            /// </summary>
            public readonly List<byte[]> Sent = new List<byte[]>();
            public bool Stopped;

            public MemoryConnection() : base(LogMaker.Console) { }

            /// <summary>
            /// Both endpoints are null because nothing in these tests has an address.
            /// </summary>
            public override IPEndPoint RemoteEndPoint => null;
            public override IPEndPoint LocalEndPoint => null;
            public override void SendData(byte[] data, int offset, int count) => Sent.Add(data.Skip(offset).Take(count).ToArray());
            public override void Start() { }
            public override void StopReceiving() => Stopped = true;

            /// <summary>
            /// Appends bytes as if they had arrived on the socket and has them parsed at once.
            /// </summary>
            public void Feed(byte[] bytes)
            {
                // The steps must run in this order: reserve room in the receive buffer, copy into
                // it, mark the bytes as received, then parse. Tests assert right after Feed, so
                // they rely on the packets' effects being in place when ProcessData returns.
                var free = PrepareReader(bytes.Length);
                Buffer.BlockCopy(bytes, 0, free.Data, free.Offset, bytes.Length);
                ExtendReader(bytes.Length);
                ProcessData();
            }
        }

        /// <summary>
        /// Keeps everything in memory. TestContext hands out one instance, so a second Enter in the
        /// same test finds what the first one stored.
        /// </summary>
        internal class MemoryStorage : IStorage
        {
            public readonly Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>();
            /// <summary>
            /// Lists are keyed by number, and within a list items are sorted by id. ListLoad
            /// therefore yields ascending ids, and adding an id that already exists overwrites it.
            /// </summary>
            private readonly Dictionary<int, SortedDictionary<long, byte[]>> _lists = new Dictionary<int, SortedDictionary<long, byte[]>>();
            public void Store(string entry, byte[] data, int offset, int count) => Entries[entry] = data.Skip(offset).Take(count).ToArray();
            /// <summary>
            /// An entry that was never stored loads as null.
            /// </summary>
            public byte[] Load(string entry) => Entries.TryGetValue(entry, out var data) ? data : null;
            public void ListAdd(int list, long id, byte[] data, int offset, int count) => List(list)[id] = data.Skip(offset).Take(count).ToArray();
            public void ListDelete(int list, long id) => List(list).Remove(id);
            public IEnumerable<ListItem> ListLoad(int list) => List(list).Select(p => new ListItem { Id = p.Key, Data = p.Value }).ToList();
            /// <summary>
            /// A list is created on first use, so loading or deleting from an unknown list works on
            /// an empty list instead of throwing.
            /// </summary>
            private SortedDictionary<long, byte[]> List(int list) => _lists.TryGetValue(list, out var l) ? l : _lists[list] = new SortedDictionary<long, byte[]>();
        }

        // Runs queued work at once (delayed work is left alone); Accept plays the connector:
        // handshake out, then the server's first packet in.
        internal class TestContext : IClientContext, INotificationContext
        {
            public event Action<IConnection> SendHandshake;
            private Action<IConnection, string, byte[]> _callback;
            private readonly MemoryStorage _storage = new MemoryStorage();
            /// <summary>
            /// Collects the ids passed to Add, so a test can see that the client scheduled
            /// notifications.
            /// </summary>
            public readonly List<int> Scheduled = new List<int>();

            public TestContext(string rootKey) { RootKey = rootKey; }

            public int Platform => 3;
            public string RootKey { get; }
            public string DataFolder => System.IO.Path.GetTempPath();
            public string DeviceId => "device-1";
            /// <summary>
            /// Work with a zero or negative delay runs inline, before Enqueue returns. Work with
            /// any positive delay is dropped, so timers never fire in these tests.
            /// </summary>
            public void Enqueue(Action action, TimeSpan delay) { if (delay <= TimeSpan.Zero) action(); }
            /// <summary>
            /// No connection is made here. The callback is kept until Accept calls it.
            /// </summary>
            public void Connect(string redirect, Action<IConnection, string, byte[]> callback) => _callback = callback;
            public IStorage CreateStorage() => _storage;
            public INotificationContext CreateNotificationContext() => this;
            public LogMaker.Factory CreateLogFactory() => LogMaker.Console;
            public bool Local => true;
            // The level editor's calls run here too.
            public bool IsEditor => true;
            /// <summary>
            /// Only the id is recorded; the time and text are ignored.
            /// </summary>
            public string Add(int id, DateTime when, string text) { Scheduled.Add(id); return string.Empty; }
            public void Remove(int id) { }
            public string Render(INotification notification) => notification.Type.ToString();

            /// <summary>
            /// Raises the handshake event first, so the client's handshake becomes Sent[0]. Then it
            /// passes the server's first packet to the stored callback under the name "server".
            /// Connect must have run before this, or the callback is unset.
            /// </summary>
            public void Accept(MemoryConnection connection, byte[] packet)
            {
                SendHandshake?.Invoke(connection);
                _callback(connection, "server", packet);
            }
        }

        /// <summary>
        /// Its public key becomes the RootKey the client checks server handshakes against. Only
        /// this key signs them.
        /// </summary>
        private readonly RSACryptoServiceProvider _root = new RSACryptoServiceProvider(1024);
        /// <summary>
        /// The client encrypts its session key with this key's public half, and Enter decrypts it
        /// with the private half.
        /// </summary>
        internal readonly RSACryptoServiceProvider _server = new RSACryptoServiceProvider(1024);
        /// <summary>
        /// The bytes 1 to 16. They travel in the handshake and also encrypt the auth reply, so both
        /// sides use the same IV.
        /// </summary>
        internal readonly byte[] _iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        internal readonly TestContext _context;
        internal readonly BelriNex.Client.Net.Client _client;
        /// <summary>
        /// The moment the player's city clock should read. Enter sends its offset from the current
        /// time, so the client's City.Now lands here.
        /// </summary>
        private readonly DateTime _start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        internal MemoryConnection _connection;
        /// <summary>
        /// Points at the arguments of the most recent Enter call. Each Enter() replaces it.
        /// </summary>
        private ByteReader _lastEnter;

        public ClientTests()
        {
            // ExportCspBlob(false) exports only the public parameters, so the client never holds
            // the root's private key.
            _context = new TestContext(Convert.ToBase64String(_root.ExportCspBlob(false)));
            _client = new BelriNex.Client.Net.Client(_context);
        }

        public void Dispose()
        {
            _root.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Builds one packet from a code and a payload. It serves for events and also for raw
        /// frames such as the auth reply and mail, which carry no ordinal or hash.
        /// </summary>
        internal static byte[] Frame(int code, Action<ByteWriter> write)
        {
            var writer = PacketUtils.PacketWriter();
            write(writer);
            return PacketUtils.MakePacket(code, writer);
        }

        // A server event: [ordinal][hash 0, always taken][args].
        internal void Event(int code, int ordinal, Action<ByteWriter> args = null)
        {
            // Each event is its own frame and is handled at once through Feed.
            _connection.Feed(Frame(code, w =>
            {
                w.Write7BitEncodedInt(ordinal);
                w.WriteUInt32(0u);
                args?.Invoke(w);
            }));
        }

        // A client call: [kind][object id][ordinal][hash][args]; returns the reader at the args.
        internal ByteReader Call(int index, int kind, int ordinal, uint hash)
        {
            // The index counts sends on the current _connection only, and every Enter() makes a
            // new one.
            var reader = new ByteReader(_connection.Sent[index]);
            // Skips the leading 7-bit-encoded value, as the auth check in Enter does, to reach the
            // kind byte.
            reader.Read7BitEncodedInt();
            Assert.Equal(kind, reader.ReadUInt8());
            // Every call in these tests targets ObjectId.None.
            Assert.Equal(ObjectId.None, reader.ReadObjectId());
            Assert.Equal(ordinal, reader.Read7BitEncodedInt());
            Assert.Equal(hash, reader.ReadUInt32());
            return reader;
        }

        /// <summary>
        /// Builds the server's first packet: [IV length][IV][server key][name][signature][string].
        /// With forge set, the signature no longer matches.
        /// </summary>
        internal byte[] ServerHandshake(bool forge)
        {
            var writer = PacketUtils.PacketWriter();
            writer.WriteInt8(_iv.Length);
            writer.WriteBytes(_iv);
            // The signature covers from this point on: the key blob with its length prefix and the
            // server name. The IV is not covered.
            var keyFrom = writer.Position;
            writer.WriteBytesWithLen(_server.ExportCspBlob(false));
            writer.WriteString("test server");
            // Hashes those bytes with SHA-1 and signs them with PKCS#1 v1.5 padding using the
            // root's private key.
            var sign = _root.SignHash(SHA1.HashData(writer.Data.AsSpan(keyFrom, writer.Position - keyFrom)), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            if (forge)
                sign[5] ^= 1;
            writer.WriteBytesWithLen(sign);
            writer.WriteString("{}");
            return PacketUtils.MakePacket((int)PacketId.Handshake, writer);
        }

        // Connects, checks the server key, authenticates and answers the Enter that follows with
        // the player's city and Entered.
        internal void Enter()
        {
            // The client is asked to enter first, so that Connect has stored the callback before
            // Accept uses it.
            _client.Enter();
            _connection = new MemoryConnection();
            _context.Accept(_connection, ServerHandshake(false));
            // After accepting the handshake, the client's second send is its auth packet.
            var auth = new ByteReader(_connection.Sent[1]);
            auth.Read7BitEncodedInt();
            Assert.Equal((int)PacketId.Handshake, auth.ReadUInt8());
            // Decrypts with OAEP padding (the true argument) using the server's private key, which
            // recovers the session key the client chose.
            var authKey = _server.Decrypt(auth.ReadBytesWithLen(), true);

            // The auth reply carries user id 77, Success, a two-byte blob and an empty int array.
            // It is encrypted with the session key and the shared IV and sent as a raw frame with
            // code 3.
            var reply = ThisThread.Writer();
            reply.WriteObjectId(new ObjectId(77));
            reply.WriteUInt8((int)AuthResult.Success);
            reply.WriteBytesWithLen(new byte[] { 9, 8 });
            reply.WriteInt32SWithLen(new int[0]);
            var sealedReply = Crypt.Encrypt(authKey, _iv, reply);
            _connection.Feed(Frame(3, w => w.WriteBytes(sealedReply)));

            // The third send is the Enter call: kind 2, ordinal 10. Its first argument is the
            // serial of the last command, which is 10 on a fresh client.
            _lastEnter = Call(2, 2, 10, 3492047233u);

            // The config as ConfigItem data, then the player's city as the server's own User
            // writes it: [block][Int32 size][bytes] for every block.
            var io = new SerializationIo();
            var config = PlainConfig.Make(LogMaker.Console, new ConfigIo());
            // Sends one event per config item (code 1, ordinal 1) with the item's index and data.
            // UpdateDataSource runs first so that DataSource holds the item's current state.
            foreach (var item in config)
            {
                item.UpdateDataSource();
                Event(1, 1, w => { w.Write7BitEncodedInt(item.Index); w.WriteBytesWithLen(item.DataSource); });
            }
            var serialization = new UserSerialization(LogMaker.Console, io, true, false);
            var user = new User(LogMaker.Console, serialization, config, new ObjectId(77));
            // The clock is set to _start before MakeDefault, so the default city is made at that
            // moment.
            user.ResetNow(_start);
            user.MakeDefault(0, false);
            var city = new ByteWriter(1024, 1 << 20);
            foreach (UserBlock block in EnumUtils.Values<UserBlock>())
            {
                city.WriteUInt8((int)block);
                var sizeAt = city.Position;
                // This is a placeholder that is patched once the block's size is known. For
                // example, if sizeAt is p and the block writes 10 bytes, Position ends at p + 14,
                // and the stored size is 14 − 4 = 10.
                city.WriteInt32(0);
                serialization.WriteBlock(user, (int)block, city);
                ByteWriter.WriteUInt32(city.Data, sizeAt, (uint)(city.Position - sizeAt - 4));
            }
            var cityData = city.MakeData();
            // Ordinal 2 carries the server time, the offset from now to _start, 5, false and the
            // city bytes. Adding the offset to the current time gives _start, and the first test
            // checks this within a minute.
            Event(1, 2, w =>
            {
                w.WriteDateTime(DateTime.UtcNow);
                w.WriteTimeSpan(_start - DateTime.UtcNow);
                w.Write7BitEncodedInt(5);
                w.WriteBool(false);
                w.WriteBytesWithLen(cityData);
            });
            // Ordinal 4 has no arguments and finishes the entry, so Entered fires.
            Event(1, 4);
        }

        [Fact]
        public void ConnectsAuthenticatesEntersAndRefusesAForgedServerKey()
        {
            // Counts Entered. It must be 1 after both the forged attempt and the real one, which
            // shows the forged server never got that far.
            var entered = 0;
            _client.Entered += () => entered++;

            _client.Enter();
            var forged = new MemoryConnection();
            // With a bad signature, the only send is the client's own handshake. No auth goes out
            // and the client holds no connection.
            _context.Accept(forged, ServerHandshake(true));
            Assert.Single(forged.Sent);
            Assert.False(_client.HasConnection);

            Enter();
            Assert.Equal(1, entered);
            Assert.True(_client.SessionActiveAndReady);
            Assert.Equal(new ObjectId(77), _client.Auth.User);
            // Scheduled can only fill through Add, so this shows the entered client scheduled
            // notifications.
            Assert.NotEmpty(_context.Scheduled);
            Assert.Equal(new ObjectId(77), _client.User.Id);
            Assert.NotNull(_client.User.City.Buildings.FindByDescripitionId(PlainConfig.Hq));
            Assert.InRange(_client.City.Now, _start, _start + TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void CityCommandGoesOutAndItsAcknowledgementCompletesItWhileAWrongOneDisconnects()
        {
            Enter();
            var barracks = _client.City.Config.Building[PlainConfig.Barracks];
            Assert.Equal(ChangeCityReply.Success, _client.City.Build(barracks, new FVector(30.5f, 30.5f), Rotation.R0, true));
            // Serial 11 is the next after the Enter call's 10.
            var build = Call(_connection.Sent.Count - 1, 16, 1, 3057021738u);
            Assert.Equal(11, build.Read7BitEncodedInt());
            // The command carries a non-empty array of times before the building id and position.
            Assert.NotEmpty(build.ReadArray(r => r.ReadDateTime()));
            Assert.Equal(PlainConfig.Barracks, build.Read7BitEncodedInt());
            Assert.Equal(new FVector(30.5f, 30.5f), build.ReadFVector());

            // A PvE command takes the next serial of the same sequence.
            Assert.Equal(PveReply.Success, _client.Pve.ClearEvents(true));
            Assert.Equal(12, Call(_connection.Sent.Count - 1, 23, 7, 329431209u).Read7BitEncodedInt());

            // Acknowledgements name serials, here in the order they were sent.
            Event(16, 1, w => w.Write7BitEncodedInt(11));
            Event(16, 1, w => w.Write7BitEncodedInt(12));
            Assert.True(_client.HasConnection);
            // Nothing is pending any more, so the same acknowledgement again is a wrong one.
            Event(16, 1, w => w.Write7BitEncodedInt(12));
            Assert.False(_client.HasConnection);
        }

        [Fact]
        public void AnEnterAgainGoesOnFromTheLastCommandAndNamesTheStoredCity()
        {
            Enter();
            // A fresh client reports 10 as its last command serial.
            Assert.Equal(10, _lastEnter.Read7BitEncodedInt());
            var barracks = _client.City.Config.Building[PlainConfig.Barracks];
            _client.City.Build(barracks, new FVector(30.5f, 30.5f), Rotation.R0, true);
            // Acknowledging 11 leaves nothing pending before the disconnect.
            Event(16, 1, w => w.Write7BitEncodedInt(11));
            // MemoryStorage outlives the connection, so the next Enter sees what the client
            // stored.
            _client.Disconnect();

            Enter();
            // The second Enter resumes from 11, the last command sent.
            Assert.Equal(11, _lastEnter.Read7BitEncodedInt());
            _lastEnter.ReadDateTime();
            Assert.NotEmpty(_lastEnter.ReadArray(r => r.ReadUInt32()));
            // One hash per UserBlock. Non-zero hashes show that a stored city was found and
            // described.
            var cityHash = _lastEnter.ReadArray(r => r.ReadUInt32());
            Assert.Equal(EnumUtils.MapSize<UserBlock>(), cityHash.Length);
            Assert.Contains(cityHash, h => h != 0);
        }

        [Fact]
        public void ClanChatMailAndOtherEventsArriveThroughTheirHandlers()
        {
            Enter();
            var chat = ThisThread.Writer();
            // The chat payload is a message header with sender 5 and the text, followed by
            // ObjectId.None.
            chat.WriteMessageHeader(MessageType.ClanChatMessage, new ObjectId(5), "hello clan");
            chat.WriteObjectId(ObjectId.None);
            var chatData = chat.MakeData();
            // Code 17, ordinal 5, carrying stored message 21.
            Event(17, 5, w => w.WriteStoredMessage(new StoredMessage(21, DateTime.UtcNow, chatData)));
            // The message waits for its sender's info, which the informer brings.
            Assert.Empty(_client.Clan.Chat);
            var info = ThisThread.Writer();
            info.WriteUserInfo(new UserInfo { Id = new ObjectId(5), Name = "ann" });
            var infoData = info.MakeData();
            // Code 20, ordinal 1: the object kind, its id and its encoded info. This is what
            // releases the waiting chat message.
            Event(20, 1, w =>
            {
                w.Write7BitEncodedInt((int)ObjectKind.User);
                w.WriteObjectId(new ObjectId(5));
                w.WriteBytesWithLen(infoData);
            });
            Assert.Equal("hello clan", _client.Clan.Chat.Single().Header.Text);

            var mail = ThisThread.Writer();
            mail.WriteMessageHeader(MessageType.MailClan, new ObjectId(5), "welcome");
            mail.WriteObjectId(ObjectId.None);
            var mailData = mail.MakeData();
            // Code 2 is sent as a raw frame with no ordinal or hash. The leading 0 ends an empty
            // list of removed ids, and the new message follows.
            _connection.Feed(Frame(2, w =>
            {
                w.Write7BitEncodedLong(0);
                w.WriteStoredMessage(new StoredMessage(31, DateTime.UtcNow, mailData));
            }));
            Assert.Equal("welcome", _client.Messages(MessageList.Mail).Single().Header.Text);
            // Removed ids come first and end with 0.
            _connection.Feed(Frame(2, w => { w.Write7BitEncodedLong(31); w.Write7BitEncodedLong(0); }));
            // Removing 31 empties the mail list again.
            Assert.Empty(_client.Mail.Generic);

            // Chat (19) and PvE (23) events reach their services too.
            Event(19, 1, w => w.Write7BitEncodedInt(250));
            Assert.Equal(250, _client.Chat.MaxMessageLen);
            // A PvE event with ordinal 1 and no arguments leaves the client disconnected.
            Event(23, 1);
            Assert.False(_client.HasConnection);
        }
    }
}
