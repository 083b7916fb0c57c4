/*
 * Makes an icon update at once.
 */
namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IUpdatableIcon {
        void UpdateNow();
    }
}
