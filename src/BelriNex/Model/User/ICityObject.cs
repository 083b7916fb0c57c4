/*
 * Gives a city object's position, rotation and size.
 */
using Common.Geometry;

namespace BelriNex.Model.User {
    public interface ICityObject {
        FVector Position { get; }
        Rotation Rotation { get; }
        FSize Size { get; }
    }
}
