/*
 * Places a dynamic PveFight holding one monster of the given id at a point, tagged with a quest id
 * (0 by default) so KillMonsterCondition can find it.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public static class PveMapUtils {
        public static void Spawn(this IPveMap map, Vector point, int monster, int quest = 0) {
            var cellContent = new PveFight {
                Monsters = new[] { new System.Collections.Generic.KeyValuePair<int, int>(monster, 1) },
                Quest = quest,
            };
            map.AddDynamic(point, cellContent);
        }
    }
}
