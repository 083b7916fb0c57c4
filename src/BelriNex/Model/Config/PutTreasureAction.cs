/*
 * Quest action that places a treasure carrying the given resources and the quest's id on each of
 * the quest's points. Invoke always returns true, even when the quest has no points.
 */
namespace BelriNex.Model.Config
{
    using BelriNex.Model.Types;

    public class PutTreasureAction : IQuestCondition
    {
        public readonly Resources Resources;

        public PutTreasureAction(Resources resources)
        {
            Resources = resources;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            foreach (var p in quest.Points)
            {
                // A new PveTreasure is built for each point, so every map cell gets its own
                // content object.
                PveTreasure t = new PveTreasure
                {
                    Resources = Resources,
                    Quest = quest.Id
                };
                quests.Map.AddDynamic(p, t);
            }
            return true;
        }
    }
}
