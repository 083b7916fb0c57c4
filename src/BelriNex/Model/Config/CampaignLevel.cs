/*
 * Plain data for one campaign level: its defender layout, resources and parent level ids, plus a
 * back-reference to the owning campaign.
 */
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class CampaignLevel
    {
        public int Id;
        public string Name;
        public Defender Defender;
        public Resources Resources;
        public int[] Parents;

        /// <summary>
        /// Set by the Campaign.Levels setter; null until the level is placed in a campaign.
        /// </summary>
        public Campaign Campaign { get; private set; }

        public void SetCampaign(Campaign campaign)
        {
            Campaign = campaign;
        }

        public override string ToString()
        {
            return string.Format(
                "{{Id: {0}, Name: {1}, Defender: {2}, Resources: {3}, Parents: {4}}}", Id, Name, Defender, Resources,
                Output.Enumerable(Parents));
        }
    }
}
