/*
 * A callback that takes a building action, plus the action kinds. Values are implicit, so Info is
 * 0 and inserting a kind renumbers every later one.
 */
namespace BelriNex.Unity.Game.Ui.Home {
    public delegate void BuildingAction(BuildingActionType action);

    public enum BuildingActionType {
        Info, Cancel, Build, SelectLine, Rotate, RotateLine,
        Immediate, Upgrade, Downgrade, Collect,Produce, Research,
        RemoveObstacle, RemoveFlyingObstacle, Boost, BoostAll, GotoPve,
        Reload, ReloadAll, MyClan, RequestTroops, Talk, XBowMode,
        EditorDelete,
    }
}
