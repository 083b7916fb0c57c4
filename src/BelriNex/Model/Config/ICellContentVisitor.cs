/*
 * Six overloads, one per PVE cell content type; every implementing visitor must handle all six.
 */
namespace BelriNex.Model.Config
{
    public interface ICellContentVisitor
    {
        void Visit(PveCampaign campaign);
        void Visit(PveFight fight);
        void Visit(PveMine mine);
        void Visit(PveTreasure treasure);
        void Visit(PveWork work);
        void Visit(PveNpc npc);
    }
}
