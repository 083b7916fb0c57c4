// Stands in for the game's server: the calls it reads ([ordinal][hash][args], as the project's
// proxies write them) and the events it answers them with.
using System;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Net;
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
            WarClock = new System.Threading.Timer(_ => { lock (this) EndWars(); }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void Call(Connection connection, int kind, ObjectId target, ByteReader reader)
        {
            var player = connection.Player;
            // Each call is answered on the connection that made it, though another device has
            // entered as the same player since; the player's events follow it there.
            player.Connection = connection;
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
                case 2 when ordinal == 3:
                    Complaint(player, reader.Read7BitEncodedInt(), reader.ReadObjectId());
                    break;
                case 2 when ordinal == 8:
                    player.User.Chat.SetLastRead(reader.Read7BitEncodedInt(), reader.Read7BitEncodedLong());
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
                case 18:
                    Battle(player, kind == 18 ? ordinal : 0, reader);
                    break;
                case 2 when ordinal == 17:
                    player.User.SeenLeagueChange(reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                    break;
                case 2 when ordinal == 18:
                    player.User.City.Obstacles.AddGraves(reader.ReadArray(r => r.ReadFVector()), true);
                    break;
                case 17 when ordinal == 15 || ordinal == 16:
                    Reserve(player, ordinal, reader);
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
                case 16:
                    CityCommand(connection, player.User, ordinal, reader);
                    break;
                case 23:
                    PveCommand(connection, player.User, ordinal, reader);
                    break;
                case 2 when ordinal == 5:
                    Purchase(player, (UserCredentialsType)reader.Read7BitEncodedInt(), reader.ReadString());
                    break;
            }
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
            // Quests whose start holds are taken on each enter: a new player's tutorial; and the
            // server's special offer is chosen, at the enter's time.
            player.User.Pve.Enter(DateTime.UtcNow);
            player.User.Complete(DateTime.UtcNow);
            player.User.Offers.Entered(player.User);
            if (player.Clan != null)
                player.User.ChangeClan(player.Clan.Id, player.Rank, player.Clan.Model.War.End);
            SendCity(player, clientTime);
            connection.Send(1, 4, 3472063381u, null);
            SendMail(player, player.Mail.Where(m => mail == null || !mail.Contains(m.Id)));
            if (player.Clan != null)
                SendClan(player, true);
        }

        /// <summary>
        /// A store's receipt, paid only when the store (the billing stand-in, which answers unpaid
        /// unless a test made it paid) says it is: its lot is paid to the player's copy with
        /// Payments, and a lot fit for clan gifts leaves a gift in the player's clan.
        /// </summary>
        private void Purchase(Player player, UserCredentialsType type, string receipt)
        {
            var good = Config.Shop.FindGood(receipt);
            if (good == null || !BelriNex.Unity.Game.Ui.Home.Billing.Paid)
                return;
            var payment = new Payment { Type = type, OrderId = (++_serial).ToString(), ItemId = receipt, Time = DateTime.UtcNow };
            player.User.Payments.Add(payment, good);
            var gifts = player.Clan != null && good.Value.OkForClanGifts && Config.Misc.ClanGifts > 0;
            player.Connection.Send(1, 6, 3772943881u, w =>
            {
                w.Write7BitEncodedInt((int)type);
                w.WriteString(payment.OrderId);
                w.WriteString(payment.ItemId);
                w.WriteDateTime(payment.Time);
                w.WriteBool(gifts);
            });
            if (gifts)
                Gift(player);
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
        /// Debug calls: AttackMe (1) records a defence, Reset (2) starts the player's city afresh,
        /// SetRating (3) moves the player to the rating's league and SpawnGraves (9) puts graves in
        /// it, each sending the city; the calls DebugService also does on the client's own copy are
        /// done on the city and sea it holds the same way.
        /// </summary>
        private void Debug(Player player, int ordinal, ByteReader r)
        {
            var user = player.User;
            var quests = user.Pve.Quests;
            switch (ordinal)
            {
                case 1:
                    // AttackMe: an attack that took nothing, left as a recent defence.
                    user.OfflineEvents.AddDefence(NewPlayer().Id, 0, DateTime.UtcNow, new int[0]);
                    SendCity(player, DateTime.UtcNow);
                    break;
                case 2:
                    player.User = MakeUser(player.Id);
                    SendCity(player, DateTime.UtcNow);
                    break;
                case 3:
                    user.DoChangeRating(r.Read7BitEncodedInt(), false, true);
                    SendCity(player, DateTime.UtcNow);
                    break;
                case 4:
                    user.Statistics.Reset();
                    break;
                case 5:
                    user.Achievements.Reset();
                    break;
                case 7:
                    user.Achievements.Add((AchievementId)r.Read7BitEncodedInt(), r.Read7BitEncodedInt());
                    break;
                case 8:
                    user.Achievements.Reset((AchievementId)r.Read7BitEncodedInt());
                    break;
                case 9:
                    user.City.Obstacles.SpawnGraves(r.Read7BitEncodedInt());
                    SendCity(player, DateTime.UtcNow);
                    break;
                case 10:
                    user.City.Buildings.DisarmTraps();
                    break;
                case 11:
                    user.City.Weapons.ChangeClanUnit(WeaponType.Unit, r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), r.Read7BitEncodedInt());
                    break;
                case 12:
                    BuildingActions.ChangeLevel(user, r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), true);
                    break;
                case 13:
                    user.City.Resources.Add((ResourceId)r.Read7BitEncodedInt(), r.Read7BitEncodedInt(), ResourceChangeReason.Admin);
                    break;
                case 14:
                    user.Pve.Map.Ship.LoadHold((ResourceId)r.Read7BitEncodedInt(), r.Read7BitEncodedInt());
                    break;
                case 15:
                    user.Pve.Map.RevealAll();
                    break;
                case 16:
                    user.Pve.Map.Reset();
                    break;
                case 17:
                    user.Pve.ResetCampaigns();
                    break;
                case 18:
                    quests.ResetQuest(r.Read7BitEncodedInt());
                    break;
                case 19:
                    quests.Reset(r.ReadBool());
                    quests.CheckConditions();
                    break;
                case 20:
                    quests.Take(r.Read7BitEncodedInt());
                    break;
                case 21:
                    quests.Complete(r.Read7BitEncodedInt());
                    break;
                case 22:
                    PveMapUtils.Spawn(user.Pve.Map, r.ReadVector(), r.Read7BitEncodedInt(), 0);
                    break;
                case 24:
                    var time = r.ReadTimeSpan();
                    Complete(user, r.ReadArray(x => x.ReadDateTime()));
                    user.SkipTime(time);
                    user.Complete(r.ReadDateTime());
                    break;
            }
        }

        private User MakeUser(ObjectId id)
        {
            var user = new User(LogFactory, UserSerialization, Config, id);
            user.MakeDefault(0, false);
            return user;
        }
    }
}
