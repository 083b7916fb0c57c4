/*
 * Lets a building view take a new BuildingFill level.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public interface IBuildingChangeFill {
        void SetFill(BuildingFill fill);
    }
}
