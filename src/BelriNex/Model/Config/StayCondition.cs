/*
 * Quest condition met while the map is sailing or exploring and its current position equals one of
 * the quest's points.
 */
using BelriNex.Model;

namespace BelriNex.Model.Config
{
    public class StayCondition : IQuestCondition
    {
        public static readonly StayCondition Instance = new StayCondition();

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            var status = quests.Map.Status;
            // Any other map status fails at once, even when the position matches.
            if (status != PveStatus.Sail && status != PveStatus.Explore)
                return false;

            var position = quests.Map.Position;
            foreach (var vector in quest.Points)
            {
                if (vector == position)
                    return true;
            }
            return false;
        }
    }
}
