/*
 * Covers the client's battle service: paying for a raid and finding its victim, fighting it out,
 * the results both players see after reconnecting, revenge and clan-war attacks, and replays.
 * Tests built on ScreenWorld run against a server loop and wait with RunUntil. Tests built on
 * ClientTests check the client's last sent call with Call and feed the server's reply with Event,
 * so each step there must follow the message it answers. Raid and Fight are internal so other test
 * classes can start a raid the same way, and Fight needs the battle that Raid returns.
 */
using System;
using System.Linq;
using BelriNex.Model.Messages;
using Model.Messages;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using Game.Tests.Protocol;
using Game.Tests.Screens;
using GameServer;
using Xunit;

namespace Game.Tests.Services
{
    public class BattleServiceTests
    {
        /// <summary>
        /// Adds clan units of the melee unit to the client's city, so that an attack is not refused
        /// with NoUnits.
        /// </summary>
        private static void Arm(BelriNex.Client.Net.Client client)
        {
            client.Debug.AddClanUnits(client.City.Config.Unit[PlainConfig.Melee], 1, 3);
        }

        // A raid on whoever the server finds: another player it holds.
        internal static Battle Raid(ScreenWorld world)
        {
            Arm(world.Client);
            Battle found = null;
            // The handler is hooked before Attack so the VictimFound raised in answer is not
            // missed. The revenge flag is ignored here.
            world.Client.Battle.VictimFound += (battle, revenge) => found = battle;
            // Attack must be accepted at once, but the victim arrives later, so RunUntil waits
            // until the handler has filled found.
            Assert.Equal(AttackResult.Success, world.Client.Battle.Attack(true));
            world.RunUntil(() => found != null);
            return found;
        }

        // The raid fought out at once: every unit set down in the field's corner, then the ticks run
        // until it stops and the server releases it.
        internal static void Fight(ScreenWorld world, BelriNex.Client.Net.Client client, Battle battle)
        {
            client.Battle.Start();
            // For each weapon slot, units are placed at (1,1), (2,1), (3,1) and so on until
            // UseWeapon stops returning Success, so every unit of that weapon is set down.
            for (var i = 0; i < battle.Weapons.Length; i++)
                for (var x = 1; battle.UseWeapon(i, new FVector(x, 1), true) == BattleActionResult.Success; x++)
                {
                }
            // Tick is called until it returns false. The client then waits for the server, and
            // RunUntil holds until WaitingForFinish drops.
            while (client.Battle.Tick())
            {
            }
            world.RunUntil(() => !client.Battle.WaitingForFinish);
        }

        private static void Reconnect(ScreenWorld world, BelriNex.Client.Net.Client client)
        {
            var entered = false;
            // The handler is added before Enter so that a quick answer still sets the flag.
            client.Entered += () => entered = true;
            client.Disconnect();
            client.Enter();
            world.RunUntil(() => entered);
        }

        // The attack the client sent last: its request id, after checking the message id and the
        // war victim it names.
        private static int AttackCall(ClientTests net, long messageId, ObjectId warVictim)
        {
            // Takes the last message sent and checks it against the three expected numbers. The
            // reads below must follow the message's field order, or every later value is misread.
            var call = net.Call(net._connection.Sent.Count - 1, 2, 13, 1325902799u);
            var request = call.Read7BitEncodedInt();
            // The date array is read only to get past it.
            call.ReadArray(r => r.ReadDateTime());
            // A field expected to be 10 comes before the message id.
            Assert.Equal(10, call.Read7BitEncodedInt());
            Assert.Equal(messageId, call.Read7BitEncodedLong());
            Assert.Equal(warVictim, call.ReadObjectId());
            return request;
        }

        // The server's Victim for that request: the player's own city stands as the defender.
        private static void Victim(ClientTests net, int request)
        {
            var user = net._client.User;
            var config = user.Config;
            // The attacker carries no weapons or clan units, only heroes made from the player's
            // own buildings.
            var attacker = new Attacker { Id = user.Id, HqLevel = 1, Weapons = Weapon.EmptyWeapons, ClanUnits = Weapon.EmptyWeapons, Heroes = Attacker.MakeHeroes(user.City.Buildings) };
            // The defender is made from the player's own info and city, under victim id 5, with
            // the city's current resources.
            var defender = DefenderUtils.Make(user.CreateInfo(), 1, new Victim { Id = new ObjectId(5), HqLevel = 1 }, user.City, Weapon.EmptyWeapons, user.City.Resources.Value, 0, false);
            // The fields are written in this order: the request id, battle id 300, the hash value,
            // the attacker, the defender, an empty clan info, and two zeros.
            net.Event(18, 1, w =>
            {
                w.Write7BitEncodedInt(request);
                w.WriteObjectId(new ObjectId(300));
                // The value is the XOR of the config's and the campaign's data hashes, both taken
                // from the player's own config.
                w.WriteUInt32(config.DataHash ^ config.Campaign.DataHash);
                w.WriteAttacker(attacker);
                w.WriteDefender(defender);
                InfoIo.WriteClanInfo(w, new ClanInfo());
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(0);
            });
        }

        [Fact]
        public void ARaidPaysItsCostFindsAVictimAndIsReleasedWhenClosed()
        {
            using (var world = new ScreenWorld())
            {
                var client = world.Client;
                // With no units, the attack is refused with NoUnits, and gold is read only after
                // this refusal.
                Assert.Equal(AttackResult.NoUnits, client.Battle.Attack(false));
                var gold = client.User.City.Resources.Value.Gold;

                var found = Raid(world);

                Assert.Same(found, client.Battle.Battle);
                Assert.True(found.Defender.Id.Valid);
                Assert.NotEqual(client.User.Id, found.Defender.Id);
                // The raid costs gold, so the balance must fall below what was read before it.
                Assert.True(client.User.City.Resources.Value.Gold < gold);
                var released = false;
                // Close returns true when the release starts. Its callback runs only once the
                // server confirms, and after that HasBattle is false.
                Assert.True(client.Battle.Close(() => released = true));
                world.RunUntil(() => released);
                Assert.True(released);
                Assert.False(client.Battle.HasBattle);
            }
        }

        [Fact]
        public void ARaidsResultShowsOnBothPlayersCitiesRatingsAndJournalsAfterAReconnect()
        {
            using (var world = ScreenWorld.Home())
            {
                var client = world.Client;
                var defender = world.Another();
                // His gold mine full, the gold he stores short of what the raid takes with the mine's.
                defender.Debug.SkipTime(TimeSpan.FromHours(2));
                // AddResource takes the difference, so his stored gold becomes exactly 225
                // whatever it was before. For example, with 100 stored it adds 125.
                defender.Debug.AddResource(ResourceId.Gold, 225 - (int)defender.User.City.Resources.Value.Gold);
                var mine = defender.User.City.Buildings.First(b => b is MineBuilding).Index;
                // He is disconnected so that he is raided while offline, and his results reach him
                // on his next enter.
                defender.Disconnect();
                var battle = Raid(world);
                Fight(world, client, battle);
                Assert.False(client.Battle.WaitingForFinish);
                var summary = battle.Summary;
                var loot = (int)client.User.City.Resources.Value.Gold;
                // robbed is what the mine alone lost. The summary's gold is everything taken, from
                // storage and mine together.
                var robbed = battle.MakeDamage().Mines.Single(m => m.Index == mine).ResourceLost;
                // Storage holds only 225, so more than 225 taken shows that gold also came out of
                // the mine.
                Assert.True(summary.Resources.Gold > 225);

                Reconnect(world, client);
                Reconnect(world, defender);
                world.RunUntil(() => client.Mail.Attacks.Any() && defender.Mail.Defences.Any());

                Assert.Equal(loot, (int)client.User.City.Resources.Value.Gold);
                Assert.Equal(0, client.User.City.Weapons.ClanUnits.Weight);
                // Both players are taken to start at a rating of 100, so each ends at 100 plus
                // their own change in the summary.
                Assert.Equal(100 + summary.AttackerRatingChange, client.User.Rating);
                Assert.Equal(battle.Id, ((BattleSummaryEx)client.Mail.Attacks.Single().Body).Id);
                // Storage lost the total taken, less the mine's share. For example, with 225
                // stored, 240 taken and 30 from the mine, 225 - 240 + 30 leaves 15.
                Assert.Equal(225 - summary.Resources.Gold + robbed, (int)defender.User.City.Resources.Value.Gold);
                // The full mine is taken to hold 500, less what the raid took from it.
                Assert.Equal(500 - robbed, ((MineBuilding)defender.User.City.Buildings[mine]).ResourceAvailable());
                Assert.Equal(100 + summary.DefenderRatingChange, defender.User.Rating);
                // The offline defence event and the defence mail must both match the summary.
                Assert.Equal(summary.DefenderRatingChange, defender.User.OfflineEvents.Defences.Single().RatingChange);
                Assert.Equal(summary.Stars, ((BattleSummaryEx)defender.Mail.Defences.Single().Body).Summary.Stars);
            }
        }

        [Fact]
        public void ARevengeIsFreeAndNamesItsMessageWhileATestBattleReplaysAgain()
        {
            using (var net = new ClientTests())
            {
                // ClientTests runs no server loop, so every server answer below is fed by hand.
                net.Enter();
                var client = net._client;
                Arm(client);
                var gold = client.User.City.Resources.Value.Gold;
                bool? revenge = null;
                client.Battle.VictimFound += (battle, r) => revenge = r;
                // The defence mail it answers.
                var mail = ThisThread.Writer();
                mail.WriteMessageHeader(MessageType.MailDefence, ObjectId.None, string.Empty);
                mail.WriteBattleSummaryEx(new BattleSummaryEx { Id = new ObjectId(300), Summary = new BattleSummary() });
                var mailData = mail.MakeData();
                // The mail arrives as a stored message with id 42, the id the revenge attack then
                // names.
                net._connection.Feed(ClientTests.Frame(2, w => { w.Write7BitEncodedLong(0); w.WriteStoredMessage(new StoredMessage(42, DateTime.UtcNow, mailData)); }));

                // Message id 42 makes this a revenge on that mail. AttackCall then expects
                // ObjectId.None as the war victim, even though victim 5 is passed here.
                Assert.Equal(AttackResult.Success, client.Battle.Attack(true, new ObjectId(5), false, 42));
                Victim(net, AttackCall(net, 42, ObjectId.None));

                Assert.True(revenge);
                // Revenge costs nothing: gold is unchanged after the victim arrives.
                Assert.Equal(gold, client.User.City.Resources.Value.Gold);
                client.Battle.Start();
                // After Start, the defence mail being answered carries the Revenged flag.
                Assert.True(((BattleSummaryEx)client.Mail.Defences.Single().Body).Flags.HasFlag(BattleFlags.Revenged));
                client.Battle.Close(null);
                // After the revenge battle is closed, ReplayLastBattle returns false.
                Assert.False(client.Battle.ReplayLastBattle());

                // A battle tried out in the editor is kept, and replays.
                client.Editor.Test(client.User.City.ToJson(), false);
                client.Battle.Close(null);
                Battle replay = null;
                client.Battle.ReplayReceived += battle => replay = battle;
                Assert.True(client.Battle.ReplayLastBattle());
                Assert.Equal(BattleMode.Replay, replay.Mode);
            }
        }

        [Fact]
        public void AReplayAskedForByItsBattleIdPlaysOnceItsRecordArrives()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var client = net._client;
                var record = new ByteWriter();
                // A fake battle in Replay mode is serialized to form the record that the event
                // below sends back.
                BlockSerializationUtils.WriteAll(new BattleSerialization(LogMaker.Console, true), client.Battle.CreateFakeBattle(1, Weapon.EmptyWeapons, BattleMode.Replay), record);
                var data = record.MakeData();
                Battle replay = null;
                client.Battle.ReplayReceived += battle => replay = battle;

                client.Battle.Replay(new ObjectId(300));
                // Replay must send a call whose payload names the Battle object kind and id 300.
                var profile = net.Call(net._connection.Sent.Count - 1, 20, 2, 209780248u);
                Assert.Equal((int)ObjectKind.Battle, profile.Read7BitEncodedInt());
                Assert.Equal(new ObjectId(300), profile.ReadObjectId());
                // The record arrives with the same id, and the handler's battle is checked after
                // it.
                net.Event(20, 4, w => { w.WriteObjectId(new ObjectId(300)); w.WriteBytesWithLen(data); });

                Assert.Equal(new ObjectId(300), replay.Id);
                Assert.Equal(BattleMode.Replay, replay.Mode);
            }
        }

        [Fact]
        public void AClanWarAttackIsFreeAndNamesItsVictimWhileTheReserveTakesTrainedUnits()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var client = net._client;
                // This event puts the player in clan 9, which is at war, with the Leader rank.
                net.Event(17, 3, w =>
                {
                    InfoIo.WriteClanInfo(w, new ClanInfo { Id = new ObjectId(9), Name = "north", War = true });
                    w.Write7BitEncodedInt((int)ClanRank.Leader);
                    w.WriteDateTime(DateTime.MinValue);
                });
                Assert.Equal(new ObjectId(9), client.User.Clan);

                // Nothing trained yet, so nothing goes to the reserve.
                Assert.Equal(ChangeCityReply.NothingToCollect, client.Clan.SendToClanReserve(PlainConfig.Melee, true));
                // The reset is accepted even with nothing trained, and its call is checked against
                // the expected numbers.
                Assert.Equal(ChangeCityReply.Success, client.Clan.ResetSendToClanReserve(true));
                net.Call(net._connection.Sent.Count - 1, 16, 36, 594258049u);
                // The priorities value 0x321 must come through unchanged as the call's first
                // field.
                client.Clan.ChangeReservePriorities(0x321);
                Assert.Equal(0x321, net.Call(net._connection.Sent.Count - 1, 17, 16, 1370826961u).Read7BitEncodedLong());

                Arm(client);
                var gold = client.User.City.Resources.Value.Gold;
                Battle found = null;
                client.Battle.VictimFound += (battle, r) => found = battle;
                // The third argument makes this a clan-war attack. The call names victim 5 with
                // message id 0, and gold is left untouched.
                Assert.Equal(AttackResult.Success, client.Battle.Attack(true, new ObjectId(5), true));
                Victim(net, AttackCall(net, 0, new ObjectId(5)));
                Assert.NotNull(found);
                Assert.Equal(gold, client.User.City.Resources.Value.Gold);
            }
        }
    }
}
