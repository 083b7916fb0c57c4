/*
 * Orders building fill levels from Empty at 0 to Filled at 4.
 */
namespace BelriNex.Model.User {
    public enum BuildingFill {
        Empty,
        Few,
        Many,
        Full,
        Filled,
    }
}
