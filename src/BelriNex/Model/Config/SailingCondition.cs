/*
 * A quest condition that is met while the map is in the Sail state and its destination is one of
 * the quest's Points. It holds no state, so the shared Instance can be reused.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class SailingCondition : IQuestCondition
    {
        public static readonly SailingCondition Instance = new SailingCondition();

        public SailingCondition()
        {
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            if (quests.Map.Status == PveStatus.Sail)
            {
                Vector dest = quests.Map.Destination;
                // A single matching point is enough. Outside the Sail state, the points are not
                // examined at all.
                foreach (Vector v in quest.Points)
                {
                    if (v == dest)
                    {
                        return true;
                    }
                }
            }
            return false;

        }
    }
}
