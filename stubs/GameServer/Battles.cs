// Stands in for the game's server: raids and campaign battles, from the victim it finds to the
// result it works out by replaying the attacker's actions with the project's own Battle, done on
// both players' copies, with their battle mail and the replay it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Nexus;
using Common.Objects;
using Model.Messages;

namespace GameServer
{
    internal sealed partial class Player
    {
        // The battle it fights, the player it attacks (none in a campaign) and whether the ship's
        // army fights it.
        public Battle Battle;
        public Player Victim;
        public bool ShipArmy;
    }

    internal sealed partial class World
    {
        // How long a raid's replay is kept, as its summary's Expires tells the journal.
        private static readonly TimeSpan ReplayLife = TimeSpan.FromDays(7);
        private readonly BattleSerialization _battleSerialization = new BattleSerialization(LogFactory, true);
        private readonly Dictionary<ObjectId, Battle> _battles = new Dictionary<ObjectId, Battle>();

        /// <summary>
        /// Attack or PveAttack, as UserProxy writes them. A revenge names the defence mail of the
        /// player it attacks and a war attack its victim; any other raid takes another player it
        /// holds, or else a fresh one made with the project's own User. A campaign attack is
        /// answered with its level's defender from the config, holding the level's loot.
        /// </summary>
        private void Attack(Player player, bool pve, ByteReader reader)
        {
            var user = player.User;
            var requestId = reader.Read7BitEncodedInt();
            Complete(user, reader.ReadArray(r => r.ReadDateTime()));
            reader.Read7BitEncodedInt();
            var campaign = pve ? reader.Read7BitEncodedInt() : 0;
            var level = pve ? reader.Read7BitEncodedInt() : 0;
            var shipArmy = pve && reader.ReadBool();
            var messageId = pve ? 0 : reader.Read7BitEncodedLong();
            var warVictim = pve ? ObjectId.None : reader.ReadObjectId();
            var weapons = reader.ReadArray(r => r.ReadWeapon());
            Player victim = null;
            if (!pve)
            {
                var revenged = player.Mail.FirstOrDefault(m => m.Id == messageId && messageId != 0);
                var named = revenged.Data != null ? revenged.MakeHeader().From : warVictim;
                if (!Players.TryGetValue(named, out victim))
                    victim = Players.Values.FirstOrDefault(p => p != player && p.User != null) ?? NewPlayer();
                if (victim.User == null)
                    victim.User = MakeUser(victim.Id);
                user.PrepareAttack(messageId != 0 || warVictim.Valid, false, true);
            }
            var attacker = new Attacker
            {
                Id = player.Id, Revenge = messageId != 0, HqLevel = user.HqLevel, Clan = user.Clan, League = user.League, Rating = user.Rating,
                Level = user.Level, Weapons = weapons, Heroes = Attacker.MakeHeroes(user.City.Buildings),
                ClanUnits = shipArmy ? user.Pve.Map.Ship.ClanUnits.ToArray() : user.City.Weapons.ClanUnits.ToArray()
            };
            var battle = player.Battle = new Battle(new ObjectId(++_serial), _battleSerialization, Config, LogFactory, BattleMode.Replay)
            {
                Attacker = attacker,
                Defender = pve ? LevelDefender(user, campaign, level) : PlayerDefender(user, victim, warVictim.Valid ? WarPoints(player, victim) : 0),
                Campaign = campaign,
                Level = level
            };
            battle.UpdateConfig(Config);
            player.Victim = victim;
            player.ShipArmy = shipArmy;
            player.Connection.Send(18, 1, 2499759124u, w =>
            {
                w.Write7BitEncodedInt(requestId);
                w.WriteObjectId(battle.Id);
                w.WriteUInt32(Config.DataHash ^ Config.Campaign.DataHash);
                w.WriteAttacker(attacker);
                w.WriteDefender(battle.Defender);
                InfoIo.WriteClanInfo(w, victim?.Clan?.Info ?? new ClanInfo());
                w.Write7BitEncodedInt(campaign);
                w.Write7BitEncodedInt(level);
            });
        }

        // A copy of the level's defender whose storages hold the level's resources less what the
        // player has already stolen from it; the config's buildings stay untouched.
        private Defender LevelDefender(User user, int campaign, int level)
        {
            var info = Config.Campaign.LevelInfo(campaign, level);
            var defender = info.Defender;
            defender.Buildings = defender.Buildings.Select(b => new DefenderBuilding { DescriptionId = b.DescriptionId, Level = b.Level, Position = b.Position, Rotation = b.Rotation, Flags = b.Flags, Mode = b.Mode }).ToArray();
            DefenderUtils.FillStorages(defender.Buildings, Config, int.MaxValue, info.Resources - user.Pve.LevelStatus(campaign, level).Stolen);
            return defender;
        }

        private static Defender PlayerDefender(User user, Player victim, int warPoints)
        {
            var city = victim.User.City;
            var setting = new Victim { Id = victim.Id, Rating = victim.User.Rating, HqLevel = victim.User.HqLevel, Level = victim.User.Level };
            return DefenderUtils.Make(victim.User.CreateInfo(), user.HqLevel, setting, city, city.Weapons.ClanUnits.ToArray(), city.Resources.Value, warPoints, false);
        }

        // A war victim defends for its points in the war of the attacker's clan.
        private int WarPoints(Player player, Player victim)
        {
            if (player.Clan == null || !_wars.TryGetValue(player.Clan.Model.War.Id, out var war))
                return 0;
            var side = war.FindByDefender(victim.Id);
            return side < 0 ? 0 : war.FindDefender(side, victim.Id).Points;
        }

        /// <summary>
        /// The battle's Start (1), Actions (2) and Finish (3), and CancelAttack (0). A finished or
        /// cancelled battle is released with the player's league and rating.
        /// </summary>
        private void Battle(Player player, int ordinal, ByteReader reader)
        {
            var user = player.User;
            var battle = player.Battle;
            switch (ordinal)
            {
                case 1:
                    if (battle != null && !battle.Pve && !battle.War)
                        user.PvpStarted();
                    return;
                case 2:
                    battle?.Actions.AddActions(reader.ReadByteView());
                    return;
                case 3 when battle != null:
                    reader.Read7BitEncodedInt();
                    Complete(user, reader.ReadArray(r => r.ReadDateTime()));
                    Finish(player, battle);
                    break;
            }
            player.Battle = null;
            player.Connection.Send(1, 7, 2748080103u, w => { w.Write7BitEncodedInt(user.League); w.Write7BitEncodedInt(user.LeagueIndex); w.Write7BitEncodedInt(user.Rating); });
        }

        /// <summary>
        /// The result, replayed from the attacker's actions: the loot and used units on the
        /// attacker's copy, and of a raid the rating change on both, the loss, a defence record and
        /// shield on the defender's, the mail each reads, the replay kept, and of a war attack its
        /// place in the war.
        /// </summary>
        private void Finish(Player player, Battle battle)
        {
            battle.ServerReplay();
            var user = player.User;
            var summary = battle.Summary;
            var damage = battle.MakeDamage();
            user.AttackDone(summary, damage, battle.Pve, true, player.ShipArmy);
            if (battle.Pve)
            {
                user.Pve.UpdateLevelStatus(battle.Campaign, battle.Level, summary.Stars, summary.Resources);
                return;
            }
            var victim = player.Victim;
            var defender = victim.User;
            var now = DateTime.UtcNow;
            summary.Expires = now + ReplayLife;
            _battles[battle.Id] = battle;
            user.Statistics.PvpResult(summary.AttackerWon, summary.Stars);
            user.DoChangeRating(user.Rating + summary.AttackerRatingChange, false, true);
            defender.City.DefenceDone(summary, damage, battle.UsedDefenceUnits, false);
            defender.DoChangeRating(defender.Rating + summary.DefenderRatingChange, false, false);
            defender.OfflineEvents.AddDefence(player.Id, summary.DefenderRatingChange, now, damage.BuildingDamage);
            var shield = Config.Raid.ShieldTiming(defender.HqLevel, summary.Damage);
            if (shield > TimeSpan.Zero)
                defender.GiveShield(shield);
            var report = new BattleSummaryEx
            {
                Id = battle.Id, Flags = battle.Attacker.Revenge ? BattleFlags.Revenge : BattleFlags.None, Attacker = player.Id, Defender = victim.Id,
                Summary = summary
            };
            Deliver(player, Message(MessageType.MailAttack, victim, string.Empty, w => w.WriteBattleSummaryEx(report)));
            Deliver(victim, Message(MessageType.MailDefence, player, string.Empty, w => w.WriteBattleSummaryEx(report)));
            if (victim.Connection != null)
                SendCity(victim, now);
            if (battle.War)
                WarAttackDone(player, victim, battle);
        }

        private static void Deliver(Player player, StoredMessage message)
        {
            player.Mail.Add(message);
            if (player.Connection != null)
                SendMail(player, new[] { message });
        }

        // A kept battle's record, as InfoService.BattleData reads it.
        private bool Replay(Connection connection, int kind, ObjectId id)
        {
            if (kind != (int)ObjectKind.Battle || !_battles.TryGetValue(id, out var battle))
                return false;
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(_battleSerialization, battle, writer);
            connection.Send(20, 4, 1137855049u, w => { w.WriteObjectId(id); w.WriteBytesWithLen(writer.Data, 0, writer.Position); });
            return true;
        }
    }
}
