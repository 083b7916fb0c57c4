/*
 * A quest condition that is met once the player's recorded PvP attack count reaches Count. It
 * hands itself to visitors such as the condition serializer.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class PvpAttackCondition : IQuestCondition
    {
        public readonly int Count;

        public PvpAttackCondition(int count)
        {
            Count = count;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.PveContext.PvpAttacks >= Count;
        }
    }
}
