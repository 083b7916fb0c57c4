/*
 * Tracks campaign results for each level, keyed by level id, and derives the level the player is
 * on.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Pve
{
    public class CampaignStatus
    {
        [Version(1, 0)]
        public IDictionary<int, CampaignLevelStatus> Levels = new Dictionary<int, CampaignLevelStatus>();

        public CampaignLevelStatus LevelStatus(CampaignLevel level)
        {
            return LevelStatus(level.Id);
        }

        public CampaignLevelStatus LevelStatus(int level)
        {
            return Levels.FindOrDefault(level);
        }

        /// <summary>
        /// Takes the highest recorded level id. With zero stars that level is still current,
        /// otherwise the next id is: levels up to 4 with 2 stars on level 4 give 5. An empty Levels
        /// makes Max throw.
        /// </summary>
        public int CurrentLevel()
        {
            int maxLevelId = Levels.Max(v => v.Key);
            var maxLevelStatus = LevelStatus(maxLevelId);

            return maxLevelStatus.Stars == 0 ? maxLevelId : maxLevelId + 1;
        }

        public void UpdateLevelStatus(int level, CampaignLevelStatus status)
        {
            Levels[level] = status;
        }
    }
}
