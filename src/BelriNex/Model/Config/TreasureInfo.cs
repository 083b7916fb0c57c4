/*
 * An int percent paired with the ResourceId it applies to.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct TreasureInfo
    {
        public int Percent;
        public ResourceId Resource;
    }
}
