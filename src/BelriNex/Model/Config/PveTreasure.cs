/*
 * Map cell content for a treasure: an id, its resources, an owning quest id and a remote flag.
 */
namespace BelriNex.Model.Config
{
    using BelriNex.Model.Types;

    public class PveTreasure : ICellContent
    {
        public int Id;
        public Resources Resources;
        public int Quest;
        public bool Remote;

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Resources: {1}, Quest: {2}, Remote: {3}}}", Id, Resources, Quest, Remote);
        }

        public void Accept(ICellContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
