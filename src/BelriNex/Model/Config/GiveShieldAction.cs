/*
 * Quest action that gives the PVE player a shield for the stored duration and always returns true;
 * QuestConditionIo reads the duration as a TimeSpan under code 17.
 */
using System;

namespace BelriNex.Model.Config {
    public class GiveShieldAction : IQuestCondition {
        public readonly TimeSpan Duration;

        public GiveShieldAction(TimeSpan duration) {
            Duration = duration;
        }

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            quests.PveContext.GiveShield(Duration);
            return true;
        }
    }
}
