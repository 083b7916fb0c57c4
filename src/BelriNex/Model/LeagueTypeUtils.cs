/*
 * Treats ClanWarTop and ClanTop as the clan league types.
 */
namespace BelriNex.Model {
    public static class LeagueTypeUtils {
        public static bool IsClan(this LeagueType type) {
            return type == LeagueType.ClanWarTop || type == LeagueType.ClanTop;
        }
    }
};
