/*
 * Ties a city-object component to a settable IBuilding model.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IComponentForBuilding: IComponentForCityObject {
        IBuilding Building { get; set; }
    }
}
