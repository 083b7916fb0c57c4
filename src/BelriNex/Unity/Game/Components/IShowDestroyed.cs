/*
 * Adds a destroyed percentage and a per-side neighbour drop to IShowDeath.
 */
using Unity.Utils;
using static Unity.Utils.BitGrid;

namespace BelriNex.Unity.Game.Components {
    public interface IShowDestroyed: IShowDeath {
        void SetDestroyedPercent(int percent);
        void NeighborDropDown(Side side, bool skipAnimation);
    }
}
