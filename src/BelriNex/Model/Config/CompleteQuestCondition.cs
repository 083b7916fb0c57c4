/*
 * Quest condition that holds only when every quest id in Ids is complete.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CompleteQuestCondition : IQuestCondition
    {
        public int[] Ids;

        public CompleteQuestCondition(int[] ids)
        {
            Ids = ids;
        }

        /// <summary>
        /// Stops at the first incomplete id; an empty Ids array yields true.
        /// </summary>
        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            foreach (var id in Ids)
            {
                if (!quests.IsComplete(id))
                    return false;
            }
            return true;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
