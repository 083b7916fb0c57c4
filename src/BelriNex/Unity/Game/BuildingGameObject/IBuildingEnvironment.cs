/*
 * Updates the surroundings of a city object; the controller argument defaults to null.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IBuildingEnvironment {
        void UpdateEnvironment(ICityObject building, NeighborsController2 controller = null);
    }
}
