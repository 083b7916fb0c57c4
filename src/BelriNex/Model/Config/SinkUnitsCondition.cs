/*
 * Quest condition that, when checked, tells the map to sink units and returns false, so it never
 * counts as met.
 */
using BelriNex.Model;

namespace BelriNex.Model.Config
{
    public class SinkUnitsCondition : IQuestCondition
    {
        public static readonly SinkUnitsCondition Instance = new SinkUnitsCondition();

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            quests.Map.SinkUnits();
            return false;
        }
    }
}
