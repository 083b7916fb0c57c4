/*
 * Gives quest conditions the IPveMap, the IPveContextBase and quest lookups by int id; campaign
 * completion is checked per id and level.
 */
namespace BelriNex.Model.Config
{
    public interface IQuestContext
    {
        IPveMap Map { get; }
        IPveContextBase PveContext { get; }
        bool IsComplete(int id);
        bool IsTaken(int id);
        bool IsCampaignLevelComplete(int id, int level);
        int State(int id);
        void AddArtifact(int piece);
    }
}
