// Stands in for the game's server: the calls it reads ([ordinal][hash][args], as the project's
// proxies write them) and the events it answers them with.
using System;
using System.Linq;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;

namespace GameServer
{
    internal sealed partial class World
    {
        private static readonly System.Random Random = new System.Random();
        private static readonly LogMaker.Factory LogFactory = LogMaker.Console;
        private static readonly ILogger Log = LogFactory.GetClassLogger(typeof(World));
        private readonly UserSerialization UserSerialization = new UserSerialization(LogFactory, new SerializationIo(), true, false);
        private readonly Config Config = PlainConfig.Make(LogFactory, new ConfigIo());

        public World()
        {
            foreach (var item in Config)
                item.UpdateDataSource();
        }

        public void Call(Connection connection, int kind, ObjectId target, ByteReader reader)
        {
            var player = connection.Player;
            var ordinal = reader.Read7BitEncodedInt();
            reader.ReadUInt32();
            Log.Info("Player {0}: call {1} of kind {2}", player.Id, ordinal, kind);
            // The kinds IVoidInvoker sends: User 2, City 16, Clan 17, Battle 18, Chat 19, League 22, ...
            switch (kind)
            {
                case 2 when ordinal == 1:
                    EnterChat(connection);
                    break;
                case 2 when ordinal == 2:
                    Mute(player, reader.ReadObjectId(), reader.ReadDateTime());
                    break;
                case 2 when ordinal == 10:
                    Enter(player, reader);
                    break;
                case 2 when ordinal == 12:
                    var removed = reader.Read7BitEncodedLong();
                    player.Mail.RemoveAll(m => m.Id == removed);
                    break;
                case 2 when ordinal == 13:
                case 2 when ordinal == 14:
                    Attack(player, ordinal == 14, reader);
                    break;
                case 2 when ordinal == 15:
                case 18 when ordinal == 3:
                    // A cancelled or finished battle is released.
                    connection.Send(1, 7, 2748080103u, w => { w.Write7BitEncodedInt(player.User.League); w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(player.User.Rating); });
                    break;
                case 17:
                    Clan(player, ordinal, reader);
                    break;
                case 24:
                    Debug(player, ordinal, reader);
                    break;
                case 20:
                    Informer(connection, ordinal, reader);
                    break;
                case 22 when ordinal == 1:
                    League(connection, target, reader);
                    break;
                case 3:
                    Authentication(player, ordinal, reader);
                    break;
                case 19 when ordinal == 1:
                    Chat(player, reader.ReadString());
                    break;
                case 16 when ordinal != 26 && ordinal != 38:
                    // Every city command but ServerCity and ChangeHero starts with its header:
                    // each is acknowledged in order. Build, move, collect and upgrade are done on
                    // the city it holds too, at the command's time.
                    var command = reader.Read7BitEncodedInt();
                    var ticks = reader.ReadArray(r => r.ReadDateTime());
                    connection.Send(16, 1, 3255964743u, w => w.Write7BitEncodedInt(command));
                    if (ticks != null && ticks.Length > 0)
                        player.User.Complete(ticks[ticks.Length - 1]);
                    City(player.User, ordinal, reader);
                    break;
                case 23 when ordinal != 8:
                    // A PvE command's header follows its leading arguments.
                    if (ordinal == 1)
                        reader.ReadList(r => r.ReadVector());
                    else if (ordinal == 3 || ordinal == 4 || ordinal == 10)
                        reader.ReadVector();
                    else if (ordinal == 5)
                    {
                        reader.ReadArray(r => r.ReadWeapon());
                        reader.ReadArray(r => r.ReadWeapon());
                        reader.ReadBool();
                    }
                    else if (ordinal == 6)
                    {
                        reader.Read7BitEncodedInt();
                        reader.Read7BitEncodedInt();
                        reader.Read7BitEncodedInt();
                        reader.ReadBool();
                    }
                    else if (ordinal == 9)
                        reader.Read7BitEncodedInt();
                    else if (ordinal == 12)
                        reader.ReadBool();
                    Processed(connection, reader);
                    break;
                default:
                    // Purchases (User 5 and 9) stay unpaid: no Payment event is ever sent.
                    break;
            }
        }

        private static void City(User user, int ordinal, ByteReader reader)
        {
            WorkerBuilding worker;
            if (ordinal == 1)
                BuildingActions.Build(user, user.Config.Building[reader.Read7BitEncodedInt()], reader.ReadFVector(), (Rotation)reader.Read7BitEncodedInt(), true, out worker);
            else if (ordinal == 2)
                BuildingActions.Move(user, reader.Read7BitEncodedInt(), reader.ReadFVector(), (Rotation)reader.Read7BitEncodedInt(), true);
            else if (ordinal == 3)
                BuildingActions.Collect(user, reader.Read7BitEncodedInt(), true);
            else if (ordinal == 4)
                BuildingActions.Upgrade(user, reader.Read7BitEncodedInt(), true, out worker);
        }

        private static void Processed(Connection connection, ByteReader reader)
        {
            var command = reader.Read7BitEncodedInt();
            connection.Send(16, 1, 3255964743u, w => w.Write7BitEncodedInt(command));
        }

        /// <summary>
        /// EnterData as UserIo writes it: the config items the client lacks, the player's city and
        /// Entered.
        /// </summary>
        private void Enter(Player player, ByteReader reader)
        {
            reader.Read7BitEncodedInt();
            var clientTime = reader.ReadDateTime();
            var hashes = reader.ReadArray(r => r.ReadUInt32());
            reader.ReadArray(r => r.ReadUInt32());
            reader.ReadObjectId();
            reader.Read7BitEncodedLong();
            var mail = reader.ReadArray(r => { var id = r.Read7BitEncodedLong(); r.ReadNullable(x => x.ReadUInt32()); return id; });
            var connection = player.Connection;
            foreach (var item in Config)
            {
                if (hashes == null || hashes.Length <= item.Index || hashes[item.Index] != item.DataHash)
                    connection.Send(1, 1, 3269618778u, w => { w.Write7BitEncodedInt(item.Index); w.WriteBytesWithLen(item.DataSource); });
            }
            if (player.User == null)
                player.User = MakeUser(player.Id);
            SendCity(player, clientTime);
            connection.Send(1, 4, 3472063381u, null);
            SendMail(player, player.Mail.Where(m => mail == null || !mail.Contains(m.Id)));
            if (player.Clan != null)
                SendClan(player);
        }

        private void SendCity(Player player, DateTime clientTime)
        {
            var now = DateTime.UtcNow;
            player.User.Complete(now);
            var city = new ByteWriter();
            BlockSerializationUtils.WriteAll(UserSerialization, player.User, city);
            player.Connection.Send(1, 2, 2342578427u, w =>
            {
                w.WriteDateTime(clientTime);
                w.WriteTimeSpan(now - clientTime);
                w.Write7BitEncodedInt(Random.Next());
                w.WriteBool(false);
                // Every block as [u8 block][Int32 size][bytes], without the signature in front.
                w.WriteBytesWithLen(city.Data, 4, city.Position - 4);
            });
        }

        /// <summary>
        /// Debug calls: AttackMe (1) records a defence, Reset (2) starts the player's city afresh and
        /// SetRating (3) moves the player to the rating's league, each sending the city; ChangeLevel
        /// (12) and AddResource (13) are done on the city it holds, as the client does on its own.
        /// </summary>
        private void Debug(Player player, int ordinal, ByteReader reader)
        {
            if (ordinal == 1)
            {
                // AttackMe: an attack that took nothing, left as a recent defence.
                player.User.OfflineEvents.AddDefence(NewPlayer().Id, 0, DateTime.UtcNow, new int[0]);
                SendCity(player, DateTime.UtcNow);
            }
            else if (ordinal == 2)
            {
                player.User = MakeUser(player.Id);
                SendCity(player, DateTime.UtcNow);
            }
            else if (ordinal == 3)
            {
                player.User.DoChangeRating(reader.Read7BitEncodedInt(), false, true);
                SendCity(player, DateTime.UtcNow);
            }
            else if (ordinal == 12)
                BuildingActions.ChangeLevel(player.User, reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt(), true);
            else if (ordinal == 13)
                player.User.City.Resources.Add((ResourceId)reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt(), ResourceChangeReason.Admin);
        }

        /// <summary>
        /// The victim is another player it holds, or else a fresh one made with the project's own
        /// User; Victim carries the attacker and the defender built from its city. A campaign
        /// attack (PveAttack) is answered with its level's defender from the config.
        /// </summary>
        private void Attack(Player player, bool pve, ByteReader reader)
        {
            var requestId = reader.Read7BitEncodedInt();
            reader.ReadArray(r => r.ReadDateTime());
            reader.Read7BitEncodedInt();
            var campaign = pve ? reader.Read7BitEncodedInt() : 0;
            var level = pve ? reader.Read7BitEncodedInt() : 0;
            if (pve)
                reader.ReadBool();
            else
            {
                reader.Read7BitEncodedLong();
                reader.ReadObjectId();
            }
            var weapons = reader.ReadArray(r => r.ReadWeapon());
            var user = player.User;
            var attacker = new Attacker
            {
                Id = player.Id, HqLevel = user.HqLevel, Clan = user.Clan, League = user.League, Rating = user.Rating, Level = user.Level,
                Weapons = weapons, ClanUnits = Weapon.EmptyWeapons, Heroes = Attacker.MakeHeroes(user.City.Buildings)
            };
            var victim = pve ? null : Players.Values.FirstOrDefault(p => p != player && p.User != null) ?? NewPlayer();
            if (victim != null && victim.User == null)
                victim.User = MakeUser(victim.Id);
            var defender = pve ? Config.Campaign.LevelInfo(campaign, level).Defender : PlayerDefender(user, victim);
            var battle = new ObjectId(++_serial);
            player.Connection.Send(18, 1, 2499759124u, w =>
            {
                w.Write7BitEncodedInt(requestId);
                w.WriteObjectId(battle);
                w.WriteUInt32(Config.DataHash ^ Config.Campaign.DataHash);
                w.WriteAttacker(attacker);
                w.WriteDefender(defender);
                InfoIo.WriteClanInfo(w, victim?.Clan?.Info ?? new ClanInfo());
                w.Write7BitEncodedInt(campaign);
                w.Write7BitEncodedInt(level);
            });
        }

        private static Defender PlayerDefender(User user, Player victim)
        {
            var city = victim.User.City;
            var setting = new Victim { Id = victim.Id, Rating = victim.User.Rating, HqLevel = victim.User.HqLevel, Level = victim.User.Level };
            return DefenderUtils.Make(victim.User.CreateInfo(), user.HqLevel, setting, city, Weapon.EmptyWeapons, city.Resources.Value, 0, false);
        }

        private User MakeUser(ObjectId id)
        {
            var user = new User(LogFactory, UserSerialization, Config, id);
            user.MakeDefault(0, false);
            return user;
        }
    }
}
