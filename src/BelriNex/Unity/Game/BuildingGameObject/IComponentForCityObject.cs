/*
 * Gives a component's rectangle and a call to refresh its model.
 */
using Common.Geometry;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IComponentForCityObject {
        FRect Rect { get; }
        void UpdateModel();
    }
}
