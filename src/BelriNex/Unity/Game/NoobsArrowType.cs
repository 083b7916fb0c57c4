/*
 * Tutorial arrow targets, with None at 0 and implicit values up to RemoveFlyer at 8.
 */
namespace BelriNex.Unity.Game {
    public enum NoobsArrowType {
        None,
        Build,
        Upgrade,
        MakeArmy,
        Battle,
        Pvp,
        Pve,
        ZorgsWave,
        RemoveFlyer,
    }
}
