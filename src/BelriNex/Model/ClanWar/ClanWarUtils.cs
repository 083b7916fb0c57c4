/*
 * Schedules clan wars on a grid of days counted from a fixed offset. A day lasts one day normally
 * and 900 seconds in debug mode, and only even day numbers start a war. The file also computes a
 * member's war points and handles sending units to the clan reserve and paying to reset the
 * reserve counter. Both reply-returning methods run every check first and change state only when
 * doIt is true.
 */
using System;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.ClanWar
{
    public static class ClanWarUtils
    {
        private static readonly DateTime Offset = new DateTime(2017, 3, 1, 1, 0, 0);
        private static readonly TimeSpan Length = TimeSpan.FromDays(1);
        private static readonly TimeSpan DebugLength = TimeSpan.FromSeconds(900);

        /// <summary>
        /// Always moves past the current day. Example: from day 5 the result is the start of day 6,
        /// and from day 4 it is day 6 too, so a war day already in progress is skipped.
        /// </summary>
        public static DateTime NextStart(DateTime now, bool debug)
        {
            int day = Time2Day(now, debug);
            do
            {
                ++day;
            } while(!GoodDay(day));
            return Day2Time(day, debug);
        }

        public static bool MustBeNow(DateTime now, bool debug)
        {
            int day = Time2Day(now, debug);
            return GoodDay(day);
        }

        private static bool GoodDay(int day)
        {
            return day % 2 == 0;
        }

        public static TimeSpan DayLength(bool debug)
        {
            return debug ? DebugLength : Length;
        }

        /// <summary>
        /// The tick division truncates toward zero, so the first partial day before Offset also
        /// maps to day 0.
        /// </summary>
        public static int Time2Day(DateTime dateTime, bool debug)
        {
            TimeSpan since = dateTime - Offset;
            return (int)(since.Ticks / DayLength(debug).Ticks);
        }

        public static DateTime Day2Time(int day, bool debug)
        {
            return Offset + MathUtils.Mul(DayLength(debug), day);
        }

        /// <summary>
        /// Example: Level 10 and HqLevel 5 give 60 + 1400/9 (155) = 215, which rounds down to 210.
        /// </summary>
        public static int UserPoints(ClanMember member)
        {
            return (member.Level * 6 + member.HqLevel * 280 / 9)/10*10;
        }

        /// <summary>
        /// True while the first war start after WinRatingChange is still in the future.
        /// </summary>
        public static bool WasInLastWar(ClanWarStatus war, DateTime now, bool debug)
        {
            return NextStart(war.WinRatingChange, debug) > now;
        }

        /// <summary>
        /// Checks run in order: clan membership, a produced unit of this id, a built bunker, then
        /// spare capacity. Example: capacity 20, 15 already sent and a unit weight of 6 gives
        /// InvalidCount.
        /// </summary>
        public static ChangeCityReply SendToReserve(this User.User user, int unitId, bool debug, bool doIt)
        {
            ObjectId clanId = user.Clan;
            if(!clanId.Valid)
            {
                return ChangeCityReply.NotAvailable;
            }
            if(user.City.Weapons[WeaponType.Unit].CountProduced(unitId) == 0)
            {
                return ChangeCityReply.NothingToCollect;
            }
            int sentUnits = user.City.Weapons.SentToClanReserve;
            ClanBunkerBuilding bunker = user.City.Buildings.ClanBunker();
            if(bunker == null || bunker.Level == 0)
            {
                return ChangeCityReply.NotAvailable;
            }
            int maxSendUnits = bunker.ClanBunkerLevelDescription.UnitCapacity;
            int weight = user.City.Config.WeaponWeight(WeaponType.Unit, unitId);
            if(maxSendUnits - sentUnits < weight)
            {
                return ChangeCityReply.InvalidCount;
            }
            if(doIt)
            {
                // The time handed to SendToClanReserve is half a day after the next war start.
                DateTime prev = NextStart(user.Now, debug) + new TimeSpan(DayLength(debug).Ticks/2);
                user.Statistics[StatisticId.Donated] += weight;
                user.City.Weapons.SendToClanReserve(unitId, prev);
            }
            return ChangeCityReply.Success;
        }

        /// <summary>
        /// Fails with NoResources before anything changes; when doIt is true it pays the cost and
        /// then resets the counter.
        /// </summary>
        public static ChangeCityReply ResetClanReserveCounter(this User.User user, bool doIt)
        {
            Cost cost = user.City.Weapons.ImmediateSendToReserveCost();
            if(!user.City.Resources.CanPay(cost))
            {
                return ChangeCityReply.NoResources;
            }
            if(doIt)
            {
                user.City.Resources.Take(cost, ResourceChangeReason.ClanReserve);
                user.City.Weapons.ResetSendToClanReserve();
            }
            return ChangeCityReply.Success;
        }
    }
}
