// Stands in for the game's server: the players it has seen are its whole world, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Common.Net;
using Common.Nexus;

namespace GameServer
{
    internal sealed partial class World
    {
        private readonly Dictionary<string, Player> _byCredentials = new Dictionary<string, Player>();
        internal readonly Dictionary<ObjectId, Player> Players = new Dictionary<ObjectId, Player>();

        /// <summary>
        /// Any credentials pass: a returning player is known by the id and token it was given, or
        /// by the same device or account, and admin credentials enter as the player they name;
        /// anyone else becomes a new player.
        /// </summary>
        public Player Login(AuthData credentials, Connection connection)
        {
            Player player;
            if (credentials.Type == UserCredentialsType.Admin && Players.TryGetValue(credentials.Id, out player))
                Log.Info("Admin enters as {0}", player.Id);
            else if (credentials.Type == UserCredentialsType.File)
            {
                if (!Players.TryGetValue(credentials.Id, out player) || credentials.Data == null || !player.Token.SequenceEqual(credentials.Data))
                    player = NewPlayer();
            }
            else
            {
                var key = Key(credentials);
                if (!_byCredentials.TryGetValue(key, out player))
                    _byCredentials[key] = player = NewPlayer();
            }
            if (player.Connection != null && player.Connection != connection)
                Left(player.Connection);
            player.Connection = connection;
            return player;
        }

        private static string Key(AuthData credentials) => (int)credentials.Type + ":" + Convert.ToBase64String(credentials.Data ?? new byte[0]);

        public void Left(Connection connection)
        {
            if (connection.Player != null && connection.Player.Connection == connection)
                connection.Player.Connection = null;
        }

        private Player NewPlayer()
        {
            var player = new Player(new ObjectId(Players.Count + 1), RandomNumberGenerator.GetBytes(16));
            Players.Add(player.Id, player);
            return player;
        }
    }

    internal sealed partial class Player
    {
        public readonly ObjectId Id;
        public readonly byte[] Token;
        public Connection Connection;
        public BelriNex.Model.User.User User;
        public Clan Clan;
        public readonly List<global::Model.Messages.StoredMessage> Mail = new List<global::Model.Messages.StoredMessage>();

        public Player(ObjectId id, byte[] token)
        {
            Id = id;
            Token = token;
        }
    }
}
