/*
 * Names the four resources with implicit values 0 to 3, so Gems is the default.
 */
namespace BelriNex.Model.Types {
    public enum ResourceId {
        Gems,
        Gold,
        Steam,
        Spice,
    }
}
