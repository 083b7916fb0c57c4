/*
 * Invoke takes the quest, the IQuestContext and an allowIncomplete flag and returns a bool; Accept
 * hands the condition to an IQuestConditionVisitor.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public interface IQuestCondition
    {
        void Accept(IQuestConditionVisitor visitor);
        bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete);
    }
}
