// Stands in for the game's server: the clan wars' attacks, reserve and end, done with the project's
// own ClanWar and Clan models and sent to the members of the clans they touch.
using System;
using System.Linq;
using System.Threading;
using BelriNex.Model.Battle;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Nexus;
using War = BelriNex.Model.ClanWar.ClanWar;

namespace GameServer
{
    internal sealed partial class World
    {
        // With the debug flag a war lasts the debug day, as the client settings tell the client.
        internal bool DebugWars;
        internal Timer WarClock;

        /// <summary>
        /// A war battle's end: the battle goes into the war of the attacker's clan, the attacker's
        /// war attack is counted, and both clans' points are set and sent to their members.
        /// </summary>
        private void WarAttackDone(Player player, Player victim, Battle battle)
        {
            if (player.Clan == null || !_wars.TryGetValue(player.Clan.Model.War.Id, out var war))
                return;
            var summary = battle.Summary;
            var data = new ClanWarBattleData
            {
                AttackerClan = player.Clan.Id, Attacker = player.Id, Defender = victim.Id, Battle = battle.Id, Stars = summary.Stars,
                UsedUnits = summary.UsedUnits, ClanUnits = summary.ClanUnits, Logic = summary.LogicVersion, ConfigSignsSum = summary.ConfigSignsSum
            };
            if (!war.AttackDone(data))
                return;
            var user = player.User;
            user.AddClanWarAttack(1, war.Info.End);
            player.Connection?.Send(1, 14, 3096921919u, w => { w.Write7BitEncodedInt(user.ClanWarAttacks); w.WriteDateTime(user.ClanWarEnd); });
            var points = war.ParticipantPoints(Config);
            foreach (var side in war.Info.Participants.Select(p => _clans[p.Id]))
            {
                side.Model.SetWarPoints(war.Id, points);
                SendWar(side);
            }
        }

        /// <summary>
        /// ResetReserve (15) empties the clan's reserve and ChangeReservePriorities (16) keeps the
        /// player's priorities on its copy.
        /// </summary>
        private void Reserve(Player player, int ordinal, ByteReader reader)
        {
            if (ordinal == 16)
                player.User.ChangeReservePriorities(reader.Read7BitEncodedLong());
            else if (player.Clan != null)
            {
                player.Clan.Model.War.ResetReserve();
                SendWar(player.Clan);
            }
        }

        // SendToReserve: the unit leaves the player's army for its clan's reserve.
        private ChangeCityReply SendToReserve(Player player, int unit)
        {
            var user = player.User;
            var reply = user.SendToReserve(unit, DebugWars, true);
            if (reply == ChangeCityReply.Success)
            {
                player.Clan.Model.War.AddToReserve(Config, unit, user.City.Research.UnitLevel(unit));
                SendWar(player.Clan);
            }
            return reply;
        }

        // The wars whose time is over are ended, as the clock finds them.
        private void EndWars()
        {
            var now = DateTime.UtcNow;
            foreach (var war in _wars.Values.Where(w => !w.Info.Finished && w.Info.End <= now).ToList())
                EndWar(war);
        }

        /// <summary>
        /// A war's end: it is finished, and each clan completes it with its place in the war by
        /// points and its place among the clans in wars by its war rating after it, and keeps it as
        /// a past war; each member gets the reward of the clan's league and place.
        /// </summary>
        private void EndWar(War war)
        {
            war.Finish();
            var points = war.ParticipantPoints(Config);
            var sides = war.Info.Participants.Select(p => _clans[p.Id]).ToArray();
            var places = points.Select(p => 1 + points.Count(other => other > p)).ToArray();
            var ratings = _clans.Values.Where(c => c.Model.Options.War).ToDictionary(c => c, c => c.Model.War.ClanWarRating);
            for (var i = 0; i < sides.Length; i++)
                ratings[sides[i]] = sides[i].Model.War.FutureRating(places[i], points[i]).ClanWarRating;
            for (var i = 0; i < sides.Length; i++)
            {
                var status = sides[i].Model.War;
                int oldLeague = status.League, oldPlace = status.PlaceInRating;
                var reward = Config.Raid.GetClanWarReward(oldLeague, places[i]);
                sides[i].Model.WarCompleted(1 + ratings.Values.Count(r => r > ratings[sides[i]]), places[i], points[i], DebugWars);
                sides[i].Model.SetWar(ObjectId.None, DateTime.MinValue);
                foreach (var member in MembersOf(sides[i]))
                {
                    var mine = (MineLevel)Config.Building[SpecialBuilding.GoldMine].MaxLevelAt(member.User.HqLevel);
                    var resources = Resources.Empty;
                    resources.Gems = reward.Key;
                    resources.Gold = resources.Steam = mine.Capacity * reward.Value / 1000;
                    var given = new ClanWarReward
                    {
                        Reward = resources, Clan = sides[i].Id, Rating = status.ClanWarRating, WarPlace = places[i], OldLeague = oldLeague,
                        OldPlace = oldPlace, NewLeague = status.League, NewPlace = status.PlaceInRating, WarId = war.Id
                    };
                    member.User.City.Resources.SetClanWarReward(given);
                    member.Connection?.Send(1, 15, 987514697u, w => w.WriteClanWarReward(given));
                }
                SendWar(sides[i]);
            }
        }

        // The clan's war status to its members.
        private void SendWar(Clan clan) => ToMembers(clan, 11, 631652304u, w => WriteWar(w, clan.Model.War));
    }
}
