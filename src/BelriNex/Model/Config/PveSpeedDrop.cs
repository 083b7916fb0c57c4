/*
 * One sail speed step: a load Percent threshold and the speed Value used at or above it.
 */
namespace BelriNex.Model.Config
{
    using System;

    public struct PveSpeedDrop : IComparable<PveSpeedDrop>
    {
        public int Percent;
        public int Value;

        public int CompareTo( PveSpeedDrop other )
        {
            // Orders by Percent alone, which is what the binary search in CalcSailTime relies on.
            return Percent - other.Percent;
        }

        public override string ToString()
        {
            return string.Format( "{{Percent: {0}, Value: {1}}}", Percent, Value );
        }
    }
}
