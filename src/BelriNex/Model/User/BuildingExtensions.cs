/*
 * Geometry and description helpers for buildings and city objects. Sizes follow the description
 * and the rotation, rectangles are centered on the object position, and tile rectangles use
 * integer conversions of the same center and size.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public static class BuildingExtensions
    {
        public static FSize Size(this IBuilding building)
        {
            return building.Description.Size(building.Rotation);
        }

        public static FRect Rect(this ICityObject building)
        {
            return FRect.FromCenterAndSize(building.Position, building.Size);
        }

        public static FRect RectWithBorder(this ICityObject building)
        {
            return FRect.FromCenterAndSize(building.Position, building.Size.Expand(CityUtils.HomeBaseBorder));
        }

        public static Rect RectTiles(this ICityObject building)
        {
            return global::Common.Geometry.Rect.FromCenterAndSize(building.Position.ToVector(), building.Size.ToSize());
        }

        /// <summary>
        /// Sign vectors for the four corners, in the order (+,+), (-,+), (-,-), (+,-); Corner
        /// indexes into this array, so valid corner numbers are 0 to 3.
        /// </summary>
        public static Vector[] Corners = new[]
                                             {new Vector(1, 1), new Vector(-1, 1), new Vector(-1, -1), new Vector(1, -1)};

        public static FVector Corner(this ICityObject building, int corner)
        {
            var half = FVector.FromSize(building.Size/2);
            // Half the size is scaled by the corner's signs, e.g. position (10,10) with size 4x2
            // gives (12,11) for corner 0.
            return building.Position + half.Scale(Corners[corner]);
        }

        public static BuildingLevel LevelDescription(this IBuilding building)
        {
            return building.Description.Level(building.Level);
        }

        public static int FillToIndex(this BuildingFill fill)
        {
            // Filled maps to 3; every other fill value uses its numeric enum value.
            var index = fill != BuildingFill.Filled ? (int)fill : 3;
            return index;
        }
    }
}
