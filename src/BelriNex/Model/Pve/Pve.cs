/*
 * Tracks a player's PvE progress as per-level statuses grouped by campaign id, together with a map
 * and a quest tracker that the constructor links to each other. CheckAttack runs a fixed series of
 * gates on a campaign level: parent stars or campaign quests, then map reveal, then ship position,
 * before handing off to the context. UpdateLevelStatus merges stars and stolen resources into the
 * stored status, flags the campaigns as modified on the context, and then re-checks quest
 * conditions. The remaining lifecycle calls forward to the map and the quests.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.Config;

namespace BelriNex.Model.Pve
{
    public class Pve
    {
        public const int PowerDiv = 100;

        private readonly IPveContext _context;

        public Pve(LogMaker.Factory logFactory, IPveContext context)
        {
            _context = context;
            Campaigns = new Dictionary<int, CampaignStatus>();
            // Quests receives this Pve, and the map gets its Quests reference only after both
            // exist, so this order matters.
            Map = new PveMap(logFactory, context);
            Quests = new Quests(context, this);
            Map.Quests = Quests;
        }

        public IDictionary<int, CampaignStatus> Campaigns { get; internal set; }
        public PveMap Map { get; internal set; }
        public Quests Quests { get; internal set; }

        public CampaignLevelStatus LevelStatus(int campaign, int level)
        {
            CampaignStatus levels;
            // A campaign with no record yields the default status instead of failing, so unplayed
            // levels read as fresh.
            return Campaigns.TryGetValue(campaign, out levels) ? levels.LevelStatus(level) : default(CampaignLevelStatus);
        }

        public CampaignLevelStatus LevelStatus(CampaignLevel level)
        {
            return LevelStatus(level.Campaign.Id, level.Id);
        }

        public void ResetCampaigns()
        {
            Campaigns.Clear();
            // The context is told about the change so the cleared campaigns are treated as
            // modified.
            _context.SetCampaignsModified();
        }

        public AttackResult CheckAttack(CampaignLevel level, bool shipArmy, out CampaignLevelStatus status, bool onlyPveChecks = false)
        {
            status = LevelStatus(level);
            // A level with parents opens once any one parent has at least one star; a root level
            // is instead gated by the campaign's quests.
            if (level.Parents != null && level.Parents.Length > 0)
            {
                var open = false;
                for (var i = 0; i != level.Parents.Length; ++i)
                {
                    var parentStatus = LevelStatus(level.Campaign.Id, level.Parents[i]);
                    if (parentStatus.Stars >= 1)
                    {
                        open = true;
                        break;
                    }
                }

                if (!open)
                {
                    return AttackResult.Unavailable;
                }
            }
            else
            {
                var campaignQuests = level.Campaign.RequireQuests;
                // A null RequireQuests means no requirement, but an empty array leaves complete
                // false and returns Locked; any one taken or completed quest is enough.
                if (campaignQuests != null)
                {
                    var complete = false;
                    for (var i = 0; i != campaignQuests.Length; ++i)
                    {
                        if (Quests.IsTakenOrComplete(campaignQuests[i]))
                        {
                            complete = true;
                        }
                    }

                    if (!complete)
                    {
                        return AttackResult.Locked;
                    }
                }
            }

            var point = Map.ConfigMap.CampaignPoint(level.Campaign.Name);
            // The campaign needs a point on the configured map, and that point must already be
            // revealed.
            if (point == null || !Map.Revealed(point.Value))
            {
                return AttackResult.NotRevealed;
            }

            // Ship armies need the path to be stopped and its position next to the campaign point.
            if (shipArmy)
            {
                if (Map.Path.Sailing)
                {
                    return AttackResult.Sailing;
                }

                if (!point.Value.IsNeighbor(Map.Path.Position))
                {
                    return AttackResult.TooFar;
                }
            }

            // Callers that only want the PvE gates skip the context's own attack check.
            if (onlyPveChecks)
            {
                return AttackResult.Success;
            }

            return _context.CheckAttack(shipArmy);
        }

        /// <summary>
        /// Stolen resources always accumulate, but stars only rise; the return value is the raw
        /// difference, e.g. stored 2 and new 3 gives 1 and saves 3, while new 1 gives -1 and keeps
        /// 2.
        /// </summary>
        public int UpdateLevelStatus(int campaign, int level, int stars, Resources resources)
        {
            var status = LevelStatus(campaign, level);
            status.Stolen += resources;
            var diff = stars - status.Stars;
            if (diff > 0)
            {
                status.Stars = stars;
            }

            UpdateLevelStatus(campaign, level, status);
            Quests.CheckConditions();
            return diff;
        }

        public void UpdateLevelStatus(int campaignId, int level, CampaignLevelStatus status)
        {
            // The campaign entry is created on the first recorded level.
            var campaignStatus = Campaigns.FindOrAddNew(campaignId);
            campaignStatus.UpdateLevelStatus(level, status);
            _context.SetCampaignsModified();
        }

        public void CreateDefault(int mapVersion)
        {
            Map.CreateDefault(mapVersion);
            Quests.CreateDefault();
        }

        public void SkipTime(TimeSpan duration)
        {
            Map.SkipTime(duration);
        }

        public void Complete()
        {
            Map.Path.Complete(false, false);
        }

        public bool Enter(DateTime now)
        {
            Map.Enter(now);
            return Quests.Enter();
        }
    }
}
