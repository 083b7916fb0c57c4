/*
 * Names PvE play outcomes, numbered from 1 so zero matches none of them.
 */
namespace BelriNex.Model.Pve {
    public enum PvePlayEvent {
        Explored = 1,
        CampaignFound = 2,
        HoldFull = 3,
        Returned = 4,
        Idle = 5,
    }
}
