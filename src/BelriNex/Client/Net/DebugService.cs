/*
 * Sends debug and cheat commands to the server while keeping the local user model in step. Each
 * command passes through a tee built over the commands log and a debug proxy on the session. Most
 * methods first apply the change to User locally and then send it, so the client reflects the
 * result without waiting. AttackMe, ResetClanWarAttacks, Reset, SetRating, SpawnGraves and Payment
 * only send, and ChangeLevel sends only when its local change succeeds.
 */
using System;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Common;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using ResourceId = BelriNex.Model.Types.ResourceId;
using User = BelriNex.Model.User.User;
using Random = Common.Nexus.Random;

namespace BelriNex.Client.Net
{
    public class DebugService : BaseService
    {
        private readonly ILogger _log;
        private readonly IDebug _server;

        internal DebugService(Mediator mediator) : base(mediator)
        {
            _log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(DebugService));
            // Wraps a DebugLogger over CommandsLog and a DebugProxy on the session, addressed with
            // ObjectId.None, in the DebugTee that every command here goes through.
            _server = new DebugTee(new DebugLogger(CommandsLog), new DebugProxy(Session, ObjectId.None));
        }

        public bool Active { get; internal set; }

        public void AttackMe(bool resetShield) {
            _server.AttackMe(resetShield);
        }

        public void ResetClanWarAttacks() {
            _server.ResetClanWarAttacks();
        }

        public void Reset(bool hide) {
            _server.Reset(hide);
        }

        public void ResetStatistics()
        {
            // Local statistics are cleared before the server is asked to do the same.
            User.Statistics.Reset();
            _server.ResetStatistics();
        }

        public void ResetAchievements() {
            User.Achievements.Reset();
            _server.ResetAchievements();
        }
        
        public void SetRating(int rating)
        {
            _server.SetRating(rating);
        }

        public void AddAchievement(AchievementId achievement, int value) {
            User.Achievements.Add(achievement, value);
            _server.AddAchievement(achievement, value);
        }

        public void ResetAchievement(AchievementId achievement)
        {
            User.Achievements.Reset(achievement);
            _server.ResetAchievement(achievement);
        }

        public void SpawnGraves(int count)
        {
            _server.SpawnGraves(count);
        }

        public void DisarmTraps()
        {
            User.City.Buildings.DisarmTraps();
            _server.DisarmTraps();
        }

        public void AddClanUnits(UnitDescription description, int level, int count)
        {
            User.City.Weapons.ChangeClanUnit(WeaponType.Unit, description.Id, level, count);
            _server.AddClanUnits(description.Id, level, count);
        }

        public void ChangeLevel(int index, int level)
        {
            // Applies the change locally with doIt true; the server is told only on Success, and
            // any other status is only logged.
            ChangeCityReply status = BuildingActions.ChangeLevel(User, index, level, true);
            if (status == ChangeCityReply.Success)
            {
                _server.ChangeLevel(index, level);
            }
            else
            {
                _log.Warn("Change level failed: {0}, {1} => {2}", index, level, status);
            }
        }

        public void AddResource(ResourceId res, int count)
        {
            User.City.Resources.Add(res, count, ResourceChangeReason.Admin);
            _server.AddResource(res, count);
        }

        public void ResetCampaigns()
        {
            User.Pve.ResetCampaigns();
            _server.ResetCampaigns();
        }

        public void ResetMap()
        {
            User.Pve.Map.Reset();
            _server.ResetMap();
        }

        public void RevealMap()
        {
            User.Pve.Map.RevealAll();
            _server.RevealMap();
        }

        public void Spawn(Vector point, PveMonster monster)
        {
            PveMapUtils.Spawn(User.Pve.Map, point, monster.Id, 0);
            // The local spawn passes an extra 0 argument, but the server call gets only the point
            // and the monster id.
            _server.Spawn(point, monster.Id);
        }

        public void ResetQuests(bool keepTutorial)
        {
            User.Pve.Quests.Reset(keepTutorial);
            _server.ResetQuests(keepTutorial);
            // Conditions are rechecked after both the local reset and the server call, so they run
            // against the reset quest state.
            User.Pve.Quests.CheckConditions();
        }

        public void TakeQuest(int id)
        {
            User.Pve.Quests.Take(id);
            _server.TakeQuest(id);
        }

        public void CompleteQuest(int id)
        {
            User.Pve.Quests.Complete(id);
            _server.CompleteQuest(id);
        }

        public void LoadHold(ResourceId resource, int count)
        {
            User.Pve.Map.Ship.LoadHold(resource, count);
            _server.LoadHold(resource, count);
        }

        public void ResetQuest(int id)
        {
            User.Pve.Quests.ResetQuest(id);
            _server.ResetQuest(id);
        }

        public void Payment(string itemId)
        {
            // The second argument is a decimal string built from Random.Next(1000000); no
            // credentials type is given and nothing changes locally.
            _server.Payment(UserCredentialsType.None, string.Empty + Random.Next(1000000), itemId);
        }

        public void SkipTime(TimeSpan time) {
            // Ticks come from a command made before the skip, so the server gets the pre-skip tick
            // count together with the advanced User.Now.
            var ticks = City.MakeCommand(-1).Ticks;
            User.SkipTime(time);
            // After SkipTime moves the clock, Complete runs against the new User.Now before the
            // server is told.
            User.Complete(User.Now);
            _server.SkipTime(time, ticks, User.Now);
        }
    }
}
