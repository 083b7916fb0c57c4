/*
 * Satisfied once the context's state value for this quest's id reaches Count; for example, Count 5
 * passes at a state of 5 or more.
 */
namespace BelriNex.Model.Config {
    public class KillCountCondition : IQuestCondition {
        public readonly int Monster;
        public readonly int Count;

		public KillCountCondition(int monster, int count) {
            Monster = monster;
            Count = count;
		}

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            return quests.State(quest.Id) >= Count;
        }
    }
}
