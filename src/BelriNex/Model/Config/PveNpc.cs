/*
 * Map cell content for a named NPC with its attached quest condition.
 */
namespace BelriNex.Model.Config
{
    public class PveNpc : ICellContent
    {
        public string Name;
        public IQuestCondition Condition;

        public void Accept(ICellContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
