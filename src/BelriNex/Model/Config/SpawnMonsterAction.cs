/*
 * Quest action that spawns a monster at every quest point, tagged with the quest id, cycling
 * through Monsters: three points with two monsters spawn the first, the second, then the first
 * again. Always returns true.
 */
using Common.Geometry;
using BelriNex.Model;
using Vector = Common.Geometry.Vector;

namespace BelriNex.Model.Config
{
    public class SpawnMonsterAction : IQuestCondition
    {
        public readonly int[] Monsters;

        public SpawnMonsterAction(int[] monsters)
        {
            Monsters = monsters;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            for (int i = 0; i < quest.Points.Length; i++)
            {
                var where = quest.Points[i];
                PveMapUtils.Spawn(quests.Map, where, Monsters[i % Monsters.Length], quest.Id);
            }

            return true;
        }
    }
}
