/*
 * Gets and sets a highlight SelectionState on a building view.
 */
namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IBuildingHighlight {
        SelectionState State { get; set; }
    }
}
