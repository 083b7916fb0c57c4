// Stands in for the game's server: one client's socket, its handshake, authentication and calls.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Common.Net;
using Common.Nexus;

namespace GameServer
{
    internal sealed class Connection
    {
        private const int Marker = 96991763;

        private enum State { Hello, Auth, Active }

        private readonly Server _server;
        private readonly ThreadedConnection _connection;
        private readonly byte[] _iv = RandomNumberGenerator.GetBytes(16);
        private readonly ILogger _log;
        private State _state;
        private byte[] _authKey;
        private Task _calls = Task.CompletedTask;

        public Player Player;

        public Connection(Server server, ThreadedConnection connection)
        {
            _server = server;
            _connection = connection;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(Connection));
        }

        public void Start()
        {
            _connection.Data += Received;
            _connection.Closed += () => Then(() => _server.World.Left(this));
            _connection.Start();
        }

        /// <summary>
        /// An event for the client: [ordinal][hash][args] on the code of its interface.
        /// </summary>
        public void Send(int code, int ordinal, uint hash, Action<ByteWriter> args)
        {
            Send(code, w =>
            {
                w.Write7BitEncodedInt(ordinal);
                w.WriteUInt32(hash);
                args?.Invoke(w);
            });
        }

        public void Send(int code, Action<ByteWriter> payload)
        {
            var writer = PacketUtils.ResetPacketWriter(new ByteWriter());
            payload(writer);
            _connection.SendPacket(code, writer);
        }

        private void Received(ByteReader reader)
        {
            var frames = new List<byte[]>();
            byte[] frame;
            while ((frame = PacketProcessor.Parse(reader)) != null)
                frames.Add(frame);
            reader.Consume();
            Then(() =>
            {
                foreach (var f in frames)
                {
                    var data = new ByteReader(f);
                    var len = data.Read7BitEncodedInt();
                    int code = data.ReadUInt8();
                    data.Rebind(f, data.Position, len);
                    try
                    {
                        Process(code, data);
                    }
                    catch (Exception e)
                    {
                        _log.Error("Packet {0} failed: {1}", code, e);
                    }
                }
            });
        }

        /// <summary>
        /// Runs in order, off the socket's thread: a call that sends to another player takes that
        /// player's socket, whose thread must not be waiting for the world meanwhile.
        /// </summary>
        private void Then(Action calls)
        {
            _calls = _calls.ContinueWith(_ => { lock (_server.World) calls(); });
        }

        private void Process(int code, ByteReader reader)
        {
            switch (_state)
            {
                case State.Hello:
                    if (code != (int)PacketId.Handshake || reader.ReadInt32() != Marker)
                    {
                        _connection.StopReceiving();
                        return;
                    }
                    _log.Info("Hello, version {0}", reader.Read7BitEncodedInt());
                    SendHandshake();
                    _state = State.Auth;
                    break;
                case State.Auth:
                    Authenticate(reader);
                    break;
                default:
                    // A call: the object's id, then [ordinal][hash][args] of the interface of its kind.
                    _server.World.Call(this, code, reader.ReadObjectId(), reader);
                    break;
            }
        }

        private void SendHandshake()
        {
            var rootKey = _server.RootKey;
            var writer = PacketUtils.ResetPacketWriter(new ByteWriter());
            writer.WriteInt8(_iv.Length);
            writer.WriteBytes(_iv);
            var keyFrom = writer.Position;
            writer.WriteBytesWithLen(rootKey.ExportCspBlob(false));
            writer.WriteString("game server stand-in");
            var hash = SHA1.HashData(writer.Data.AsSpan(keyFrom, writer.Position - keyFrom));
            writer.WriteBytesWithLen(rootKey.SignHash(hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            // The client's settings: every player is in the split offered the builder pack at once
            // ("offl", SplitUtils.BuilderOfferLater), not once its builders are busy for long; with
            // debug wars, "debugWars" (ClanService.ClanWarsDebug).
            writer.WriteString(_server.World.DebugWars ? "{\"offl\": 23, \"debugWars\": 1}" : "{\"offl\": 23}");
            _connection.SendPacket((int)PacketId.Handshake, writer);
        }

        private void Authenticate(ByteReader reader)
        {
            _authKey = _server.RootKey.Decrypt(reader.ReadBytesWithLen(), true);
            AuthData credentials;
            using (var data = Crypt.Decrypt(_authKey, _iv, new ByteView(reader.ReadBytesWithLen())))
                credentials = data.ReadAuthData();
            Player = _server.World.Login(credentials, this);
            _log.Info("Authed {0} as {1}", credentials, Player.Id);

            var reply = new ByteWriter();
            reply.WriteObjectId(Player.Id);
            reply.WriteUInt8((int)AuthResult.Success);
            reply.WriteBytesWithLen(Player.Token);
            reply.WriteInt32SWithLen(new int[0]);
            var writer = PacketUtils.ResetPacketWriter(new ByteWriter());
            writer.WriteBytes(Crypt.Encrypt(_authKey, _iv, reply));
            _connection.SendPacket(3, writer);
            _state = State.Active;
        }
    }
}
