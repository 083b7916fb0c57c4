/*
 * Satisfied when the PVE context's army count, with allowIncomplete passed through, reaches
 * Weight.
 */
namespace BelriNex.Model.Config {
    public class MakeArmyCondition : IQuestCondition {
        public readonly int Weight;

		public MakeArmyCondition(int weight) {
            Weight = weight;
		}

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            return quests.PveContext.CountArmy(allowIncomplete) >= Weight;
        }
    }
}
