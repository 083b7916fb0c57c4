using System.Collections.Generic;

namespace BelriNex.Model.Config {
    /// <summary>
    /// Quest action that passes its stored integer pairs to the PVE context's GenerateFlyers and
    /// then returns true; QuestConditionIo reads it under code 20.
    /// </summary>
    public class GenerateFlyerAction : IQuestCondition {
        public readonly KeyValuePair<int, int>[] Flyers;

        public GenerateFlyerAction(KeyValuePair<int, int>[] flyers) {
            Flyers = flyers;
        }

        public void Accept(IQuestConditionVisitor visitor) {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            quests.PveContext.GenerateFlyers(Flyers);
            return true;
        }
    }
}
