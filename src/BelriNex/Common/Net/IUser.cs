/*
 * Declares the user session calls, IUser, which extends IUserBase, and the callbacks, IUserEvents.
 * Several requests and replies share names. ConfigItem goes out with an int id and a uint hash and
 * comes back with a ConfigItemId and a ByteView. OldConfigs goes out as a list of OldConfig and
 * comes back as ConfigItemId-to-byte-array pairs. Only Attack and PveAttack take a CommandHeader.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Geometry;
using Common.Net;
using BelriNex.Model.Config;
using System;
using System.Collections.Generic;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Common.Net
{
    public interface IUser : IUserBase
    {
        void Enter(EnterData data);
        void ConfigItem(int id, uint hash);
        void RemoveMail(long id);
        /// <summary>
        /// Attack and PveAttack both end with the Weapon array; CancelAttack identifies the attack
        /// by an int request id instead.
        /// </summary>
        void Attack(CommandHeader header, int logic, long messageId, ObjectId warVictim, Weapon[] weapons);
        void PveAttack(CommandHeader header, int logic, int campaign, int level, bool shipArmy, Weapon[] weapons);
        void CancelAttack(int requestId);
        void OldConfigs(IList<OldConfig> request);
        void SeenLeagueChange(int league, int leagueIndex);
        void AddGraves(FVector[] graves);
        void UpdateAchievement(AchievementId achievement, long value);
		void StoreFacebookEmail(string deviceId, string email);
    }
    public interface IUserEvents
    {
        void ConfigItem(ConfigItemId id, ByteView dataSource);
        /// <summary>
        /// City delivers a time, a delta, an int seed, a debug flag and the city data as a ByteView
        /// in one call.
        /// </summary>
        void City(DateTime time, TimeSpan delta, int seed, bool debug, ByteView view);
        void News(IList<KeyValuePair<DateTime, string>> items);
        void Entered();
        /// <summary>
        /// EnterFailed carries a FailureReason together with a TimeSpan.
        /// </summary>
        void EnterFailed(FailureReason reason, TimeSpan passed);
        void Payment(Payment payment, bool clanGifts);
        void BattleFinished(int league, int leagueIndex, int rating);
        void OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items);
        void Achieved(AchievementId achievementId, int level);
        void PurchaseProcessed(uint crc);
        void AchievementUpdated(AchievementId achievementId, long value);
        void StatisticsChanged(StatisticId statistic, long value);
        void Shutdown(DateTime shutdown);
        void ClanWarAttacksChanged(int attacks, DateTime warEnd);
        void ClanWarReward(ClanWarReward reward);
    }
}
