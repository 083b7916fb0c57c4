/*
 * Shows island edges falling on a side, counts them, switches death material and moves four tree
 * groups.
 */
using UnityEngine;
using static Unity.Utils.BitGrid;

namespace BelriNex.Unity.Game.Islands {
    public interface IIslandFallDown {
        void ShowFallDown(Side side, bool full);
        int CountFallDown(Side side);
        void SetDeathMaterial(bool toDeath);
        void MoveTrees(Transform treesLeft, Transform treesRight, Transform treesUp, Transform treesDown);
    }
}
