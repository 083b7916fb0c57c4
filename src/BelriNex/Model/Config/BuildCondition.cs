/*
 * Quest condition that holds when the PvE context counts at least Count buildings among the given
 * descriptions at the given level. allowIncomplete controls whether unfinished buildings are
 * counted, and Accept dispatches to the visitor.
 */
using Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Config
{
    public class BuildCondition : IQuestCondition
    {
        public readonly int[] Descriptions;
        public readonly int Level;
        public readonly int Count;

        public BuildCondition(int[] descriptions, int level, int count)
        {
            Descriptions = descriptions;
            Level = level;
            Count = count;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.PveContext.CountBuilding(Descriptions, Level, allowIncomplete) >= Count;
        }
    }
}
