/*
 * A stateless quest condition that holds once the PvE context reports that the player has a name;
 * serializers reach it through visitor dispatch.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class SetNameCondition : IQuestCondition
    {
        public static readonly SetNameCondition Instance = new SetNameCondition();

        public SetNameCondition()
        {
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.PveContext.HasName;
        }
    }
}
