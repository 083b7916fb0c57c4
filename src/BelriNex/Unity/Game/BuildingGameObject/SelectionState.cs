/*
 * Highlight states, with None as the default 0.
 */
namespace BelriNex.Unity.Game.BuildingGameObject {
    public enum SelectionState {
        None,
        Ok,
        Bad,
        New,
    }
}
