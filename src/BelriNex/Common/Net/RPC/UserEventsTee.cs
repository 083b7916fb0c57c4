/*
 * Fans every IUserEvents call out to two other IUserEvents implementations, so one event source
 * can drive, for example, a real handler and a UserEventsLogger at once. Each method calls _pipe1
 * and then _pipe2 with exactly the arguments it received, and adds no behavior of its own. Because
 * a tee is itself an IUserEvents, tees can be nested to reach more than two receivers. For
 * example, a tee of a logger and a second tee delivers each event to three sinks.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserEventsTee : IUserEvents
    {
        /// <summary>
        /// Receives each event first. If it throws, the exception propagates out of the tee and
        /// _pipe2 never sees that event.
        /// </summary>
        private IUserEvents _pipe1;
        private IUserEvents _pipe2;

        /// <summary>
        /// Neither pipe is checked for null here, so a null pipe surfaces as a
        /// NullReferenceException only when the first event is forwarded to it.
        /// </summary>
        public UserEventsTee(IUserEvents pipe1, IUserEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static UserEventsTee Instantiate(IUserEvents pipe1, IUserEvents pipe2)
        {
            return new UserEventsTee(pipe1, pipe2);
        }

        public void ConfigItem(ConfigItemId id, global::Common.Nexus.ByteView dataSource)
        {
            _pipe1.ConfigItem(id, dataSource);
            _pipe2.ConfigItem(id, dataSource);
        }

        public void City(DateTime time, TimeSpan delta, Int32 seed, Boolean debug, global::Common.Nexus.ByteView view)
        {
            _pipe1.City(time, delta, seed, debug, view);
            _pipe2.City(time, delta, seed, debug, view);
        }

        public void News(IList<KeyValuePair<DateTime, String>> items)
        {
            // Both pipes receive the same list instance, so any change _pipe1 makes to it is what
            // _pipe2 then sees. The same holds for other reference arguments such as Payment or
            // the config byte arrays.
            _pipe1.News(items);
            _pipe2.News(items);
        }

        public void Entered()
        {
            _pipe1.Entered();
            _pipe2.Entered();
        }

        public void EnterFailed(FailureReason reason, TimeSpan passed)
        {
            _pipe1.EnterFailed(reason, passed);
            _pipe2.EnterFailed(reason, passed);
        }

        public void Payment(Payment payment, Boolean clanGifts)
        {
            _pipe1.Payment(payment, clanGifts);
            _pipe2.Payment(payment, clanGifts);
        }

        public void BattleFinished(Int32 league, Int32 leagueIndex, Int32 rating)
        {
            _pipe1.BattleFinished(league, leagueIndex, rating);
            _pipe2.BattleFinished(league, leagueIndex, rating);
        }

        public void OldConfigs(IList<KeyValuePair<ConfigItemId, Byte[]>> items)
        {
            _pipe1.OldConfigs(items);
            _pipe2.OldConfigs(items);
        }

        public void Achieved(AchievementId achievementId, Int32 level)
        {
            _pipe1.Achieved(achievementId, level);
            _pipe2.Achieved(achievementId, level);
        }

        public void PurchaseProcessed(UInt32 crc)
        {
            _pipe1.PurchaseProcessed(crc);
            _pipe2.PurchaseProcessed(crc);
        }

        public void AchievementUpdated(AchievementId achievementId, Int64 value)
        {
            _pipe1.AchievementUpdated(achievementId, value);
            _pipe2.AchievementUpdated(achievementId, value);
        }

        public void StatisticsChanged(StatisticId statistic, Int64 value)
        {
            _pipe1.StatisticsChanged(statistic, value);
            _pipe2.StatisticsChanged(statistic, value);
        }

        public void Shutdown(DateTime shutdown)
        {
            // Shutdown is forwarded like every other event, in the same pipe1-then-pipe2 order,
            // with no extra teardown in the tee itself.
            _pipe1.Shutdown(shutdown);
            _pipe2.Shutdown(shutdown);
        }

        public void ClanWarAttacksChanged(Int32 attacks, DateTime warEnd)
        {
            _pipe1.ClanWarAttacksChanged(attacks, warEnd);
            _pipe2.ClanWarAttacksChanged(attacks, warEnd);
        }

        public void ClanWarReward(ClanWarReward reward)
        {
            _pipe1.ClanWarReward(reward);
            _pipe2.ClanWarReward(reward);
        }

    }
}
