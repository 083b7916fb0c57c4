/*
 * Extension helpers that turn a description's Width and Height into a footprint rotated by a given
 * Rotation, and that find the center point for an object placed from a corner cell.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public static class CityObjectDescriptionUtils {
        public static FSize Size(this ICityObjectDescription description, Rotation rotation) {
            var size = new FSize(description.Width, description.Height);
            return size.Rotate(rotation);
        }

        public static FVector CenterFromCorner(this ICityObjectDescription description, int cx, int cy, Rotation rotation) {
            // The center is the corner plus half the rotated size; for example, if the rotated
            // size is 3×2, corner (4,5) gives (5.5,6).
            return new FVector((FInt)cx, (FInt)cy) + Size(description, rotation) / 2;
        }
    }
}
