/*
 * Names building placement targets, implicitly 0 to 3.
 */
namespace BelriNex.Unity.Game {
    public enum BuildingDestination {
        Home,
        Construction,
        War,
        WarConstruction,
    }
}
