/*
 * A quest condition that is met once the number of flyers removed, as counted by the PvE context,
 * reaches Count. allowIncomplete is passed straight through to that count.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class RemoveFlyerCondition : IQuestCondition
    {
        public readonly int Count;

        public RemoveFlyerCondition(int count)
        {
            Count = count;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.PveContext.FlyersRemoved(allowIncomplete) >= Count;
        }
    }
}
