/*
 * A quest condition that is met when every one of the quest's Points is revealed on the map. It
 * holds no state, so the shared Instance can be reused.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class RevealCondition : IQuestCondition
    {
        public static readonly RevealCondition Instance = new RevealCondition();

        public RevealCondition()
        {
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            // A quest with no points passes immediately, and the first unrevealed point ends the
            // check with false.
            foreach (Vector p in quest.Points)
            {
                if (!quests.Map.Revealed(p))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
