/*
 * Names reasons a building changed; implicit values start with Constructed at 0.
 */
namespace BelriNex.Model.User {
    public enum BuildingChangeReason {
        Constructed,
        ConstructionCancelled,
        ConstructionStarted,
        HqLevelUp,
        Reloaded,
        Boosted,
    }
}
