/*
 * Pairs a ResourceId with an int capacity in one value type.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct ResourceCapacity
    {
        public ResourceId Resource;
        public int Capacity;
    }
}
