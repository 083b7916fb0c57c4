/*
 * Extension methods that wrap an ObjectId into a FullObjectId tagged with a fixed kind number: 1
 * for user, 2 for clan, 3 for battle, 7 for clan war.
 */
using Common.Nexus;

namespace BelriNex.Model.Types {
    public static class ObjectKindUtils {
        public static FullObjectId User(this ObjectId id) {
            return new FullObjectId(1, id);
        }

        public static FullObjectId Clan(this ObjectId id) {
            return new FullObjectId(2, id);
        }

        public static FullObjectId Battle(this ObjectId id) {
            return new FullObjectId(3, id);
        }

        public static FullObjectId ClanWar(this ObjectId id) {
            return new FullObjectId(7, id);
        }
    }
}
