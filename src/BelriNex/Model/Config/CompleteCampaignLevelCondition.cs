/*
 * Quest condition that holds once the given level of the given campaign is complete.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CompleteCampaignLevelCondition : IQuestCondition
    {
        public readonly int Campaign;
        public readonly int Level;

        public CompleteCampaignLevelCondition(int campaign, int level)
        {
            Campaign = campaign;
            Level = level;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// The quest and allowIncomplete arguments are not consulted; only the context decides.
        /// </summary>
        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.IsCampaignLevelComplete(Campaign, Level);
        }
    }
}
