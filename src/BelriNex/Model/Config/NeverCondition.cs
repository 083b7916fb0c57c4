/*
 * Quest condition that is never met: Invoke always returns false. It holds no state, so the single
 * shared Instance serves every use.
 */
namespace BelriNex.Model.Config
{
    public class NeverCondition : IQuestCondition
    {
        public static readonly NeverCondition Instance = new NeverCondition();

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
