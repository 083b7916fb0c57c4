/*
 * Adds description, level, fill and construction state to a city object's placement data.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
    public interface IBuilding : ICityObject {
        BuildingDescription Description { get; }
        int Level { get; }
        BuildingFill Fill { get; }
        bool UnderConstruction { get; }
    }
}
