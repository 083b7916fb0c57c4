/*
 * Quest action that adds the stored artifact piece to the quest context and always returns true;
 * it is read as a signed byte under code 24.
 */
namespace BelriNex.Model.Config {
    public class GiveArtifactAction : IQuestCondition {
        public readonly int Piece;

        public GiveArtifactAction(int piece) {
            Piece = piece;
        }

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            quests.AddArtifact(Piece);
            return true;
        }
    }
}
