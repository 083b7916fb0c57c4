/*
 * Quest condition met once the quest state has a bit set for each listed work.
 */
using BelriNex.Model;

namespace BelriNex.Model.Config
{
    public class WorkCondition : IQuestCondition
    {
        public readonly string[] Works;

        public WorkCondition(string[] works)
        {
            Works = works;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            // Three works give mask 7, so state bits 0 to 2 must all be set.
            int mask = (1 << Works.Length) - 1;
            return (quests.State(quest.Id) & mask) == mask;
        }
    }
}
