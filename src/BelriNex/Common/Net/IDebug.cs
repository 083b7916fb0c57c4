/*
 * Declares IDebug, a set of void calls named for resets and direct changes to rating,
 * achievements, quests, resources, the map and time. Unlike ICity and IPve, no method here takes a
 * CommandHeader, and no matching events interface is declared.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Geometry;
using Common.Net;
using BelriNex.Model.Config;
using System;
using BelriNex.Model.Types;
using TimeSpan = System.TimeSpan;

namespace BelriNex.Common.Net
{
    public interface IDebug
    {
        void AttackMe(bool resetShield);
        void Reset(bool hide);
        void SetRating(int rating);
        void ResetStatistics();
        void ResetAchievements();
        void ResetClanWarAttacks();
        void AddAchievement(AchievementId achievementId, int value);
        void ResetAchievement(AchievementId achievementId);
        void SpawnGraves(int count);
        void DisarmTraps();
        void AddClanUnits(int description, int level, int count);
        /// <summary>
        /// IEditor declares the same ChangeLevel signature.
        /// </summary>
        void ChangeLevel(int index, int level);
        void AddResource(ResourceId res, int count);
        void LoadHold(ResourceId resource, int count);
        void RevealMap();
        void ResetMap();
        void ResetCampaigns();
        void ResetQuest(int id);
        void ResetQuests(bool keepTutorial);
        void TakeQuest(int id);
        void CompleteQuest(int id);
        void Spawn(Vector point, int monster);
        void Payment(UserCredentialsType type, string orderId, string itemId);
        /// <summary>
        /// SkipTime takes the span, an array of DateTime ticks and the current time together, so
        /// the current time arrives as an argument.
        /// </summary>
        void SkipTime(TimeSpan time, DateTime[] ticks, DateTime now);
    }
}
