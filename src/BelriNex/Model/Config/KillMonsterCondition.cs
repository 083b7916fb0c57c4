/*
 * Shared condition that checks every cell listed in the quest's points and fails while any of them
 * still holds a PveFight tagged with this quest's id. It passes at once when there are no points;
 * PveMapUtils.Spawn creates such tagged fights.
 */
namespace BelriNex.Model.Config {
    public class KillMonsterCondition : IQuestCondition {
        public static readonly KillMonsterCondition Instance = new KillMonsterCondition();

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}


        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
            var pve = quests.Map;
            foreach(var point in quest.Points) {
                var cell = pve[point];
                var fight = cell.Content as PveFight;
                if(fight != null && fight.Quest == quest.Id)
                    return false;
            }
            return true;
        }
    }
}
