/*
 * Resolves a moving object to its OriginalObject; any other object, one without an original, or
 * null is returned unchanged.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public static class MovingObjectUtils {
        public static ICityObject OriginalObject(ICityObject obj) {
            var moving = obj as IMovingObject;
            return moving == null || moving.OriginalObject == null ? obj : moving.OriginalObject;
        }
    }
}
