/*
 * Config item holding campaigns; LevelInfo finds a level by campaign id, then by level id inside
 * that campaign.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CampaignConfig : ConfigItemBase<Campaign>
    {
        public const uint Sign = 0xE1DA0004;

        public CampaignConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Campaign, Sign, new ConfigSerialization<CampaignConfig>(ioProvider))
        {
        }

        /// <summary>
        /// Throws when either id is unknown: the indexer for the campaign, FindById for the level.
        /// </summary>
        public CampaignLevel LevelInfo(int campaignId, int levelId)
        {
            var campaign = this[campaignId];
            return campaign.FindById(levelId);
        }
    }
}
