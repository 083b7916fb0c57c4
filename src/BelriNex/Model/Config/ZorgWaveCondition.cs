/*
 * Quest condition met once the PvE context's robot wave count is strictly greater than Level: wave
 * 3 meets Level 2 but not Level 3.
 */
using BelriNex.Model;

namespace BelriNex.Model.Config
{
    public class ZorgWaveCondition : IQuestCondition
    {
        public int Level;

        public ZorgWaveCondition(int level)
        {
            Level = level;
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.PveContext.RobotsWave() > Level;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
