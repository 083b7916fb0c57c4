/*
 * Extends a user scene with containers for buildings and obstacles, obstacle progress sync, the
 * current selection, and pooled effects shown at a position.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.UserScenes;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home {
    public interface IUserHomeScene: IUserScene {
        Container<IComponent> GetBuildingContainer(IBuilding building);
        Container<IComponent> GetObstacleContainer(Obstacle obstacle);
        void SyncProgress(Container<IComponent> container, Obstacle obstacle);
        ICityObject SelectedCityObject();
        void ShowPooledEffect(GameObject effectPrefab, Vector3 position);
    }
}
