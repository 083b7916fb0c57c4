/*
 * Converts city objects and rectangles into row-based bit masks, one ulong per row with one bit
 * per column, and places them in such an occupancy grid.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public static class CityObjectUtils
    {
        public static ObjectRect ObjectRect(this ICityObject obj)
        {
            var pos = obj.Position;
            var size = obj.Size;
            return ObjectRect(pos, size);
        }

        public static ObjectRect ObjectRect(FVector pos, FSize size)
        {
            var x1f = pos.X - size.Width/2;
            var y1f = pos.Y - size.Height/2;
            var x1 = x1f.IntValue;
            var y1 = y1f.IntValue;
            // With pos (5,4) and size 2x2, x1 is 4 and y1 is 3, so rows 3 and 4 (Y2 is exclusive)
            // get Mask 0b11 shifted left by 4.
            return new ObjectRect{Y1 = y1, Y2 = y1 + size.HeightInt, Mask = ((ulong)(1 << size.WidthInt) - 1) << x1};
        }

        public static ObjectRect ObjectRect(this FRect rect)
        {
            return ObjectRect(rect.Center, rect.Size);
        }

        public static bool InCityBounds(this ICityObject o)
        {
            var building = o as IBuilding;
            // Only non-trap buildings that have a level or are under construction count.
            return building != null && building.Description.SpecialType != SpecialBuilding.Trap &&
                   (building.Level != 0 || building.UnderConstruction);
        }

        /// <summary>
        /// Tests and sets row by row; on a collision it returns false, and rows already processed
        /// stay marked.
        /// </summary>
        public static bool AddToMask(this ObjectRect rect, ulong[] mask)
        {
            for (var y = rect.Y1; y < rect.Y2; y++)
            {
                if ((mask[y] & rect.Mask) != 0)
                    return false;
                mask[y] |= rect.Mask;
            }
            return true;
        }
    }
}
