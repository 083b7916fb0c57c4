/*
 * Adds an integer Mode to a building.
 */
namespace BelriNex.Model.User {
    public interface IBuildingWithMode : IBuilding {
        int Mode { get; }
    }
}
