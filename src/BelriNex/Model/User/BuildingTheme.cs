/*
 * Names building themes, implicitly numbered 0 to 3.
 */
namespace BelriNex.Model.User {
    public enum BuildingTheme {
        Gold,
        Steam,
        Army,
        Others,
    }
}
