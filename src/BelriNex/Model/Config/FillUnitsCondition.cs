/*
 * Quest condition shared through a single Instance. Each Invoke asks the map to fill units in the
 * tutorial and then returns false, so the condition never reports itself satisfied.
 */
namespace BelriNex.Model.Config {
    public class FillUnitsCondition : IQuestCondition {
        public static readonly FillUnitsCondition Instance = new FillUnitsCondition();

        public void Accept(IQuestConditionVisitor visitor) {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            quests.Map.FillUnitsInTutorial();
            return false;
        }
    }
}
