/*
 * Six overloads for fight result, picked treasure, work complete, quest complete, quest taken and
 * artifact events; implementers must supply all six.
 */
namespace BelriNex.Model.Pve
{
    public interface IPveEventContentVisitor
    {
        void Visit(PveFightResult evt);
        void Visit(PvePickedTreasure evt);
        void Visit(PveWorkComplete evt);
        void Visit(QuestComplete evt);
        void Visit(QuestTaken evt);
		void Visit(ArtifactGiven evt);
    }
}
