/*
 * Map cell content for a mine: an id and its resources.
 */
namespace BelriNex.Model.Config
{
    using BelriNex.Model.Types;

    public class PveMine : ICellContent
    {
        public int Id;
        public Resources Resources;

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Resources: {1}}}", Id, Resources);
        }

        public void Accept(ICellContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
