using System;
using Common.Geometry;

namespace BelriNex.Model.Config
{
    public static class NeighborUtils
    {
        /// <summary>
        /// True for the four cells one orthogonal step away (PveMapConfig.Neighbors).
        /// </summary>
        public static bool IsNeighbor(this Vector cell, Vector other)
        {
            return Math.Abs(cell.X - other.X) + Math.Abs(cell.Y - other.Y) == 1;
        }
    }
}
