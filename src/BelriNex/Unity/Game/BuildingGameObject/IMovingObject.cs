/*
 * A moving city object that also exposes an OriginalObject.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IMovingObject: ICityObject {
        ICityObject OriginalObject { get; }
    }
}
