/*
 * Stateless quest condition whose check always returns false, so Invoke never meets it. One shared
 * Instance serves all uses.
 */
using BelriNex.Model;

namespace BelriNex.Model.Config
{
    public class TapCloseCondition : IQuestCondition
    {
        public static readonly TapCloseCondition Instance = new TapCloseCondition();

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return false;
        }
    }
}
