/*
 * Quest condition met once no quest point still holds a treasure tagged with this quest's id.
 */
using BelriNex.Model;
using Vector = Common.Geometry.Vector;

namespace BelriNex.Model.Config
{
    public class TakeTreasureCondition : IQuestCondition
    {
        public static readonly TakeTreasureCondition Instance = new TakeTreasureCondition();

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            IPveMap map = quests.Map;
            // Other content, or treasure of another quest, does not block. A quest without points
            // is met at once.
            foreach (Vector quest_point in quest.Points) {
                var pveTreasure = map[quest_point].Content as PveTreasure;
                if (pveTreasure != null && pveTreasure.Quest == quest.Id)
                    return false;
            }
            return true;
        }
    }
}
