/*
 * Shared base for obstacle quest handlers that ObstacleQuestsController picks by obstacle
 * description id. Its four virtual hooks do nothing by default, so a subclass overrides only the
 * events it cares about. The remaining helpers route to the controller's static dialog methods,
 * the scene's obstacle containers, selection, and the 3D camera.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.ObstacleQuests
{
    public abstract class ObstacleQuestBase
    {
        public ObstacleQuestsController Controller;

        public HomeScene Scene;

        protected ObstacleQuestBase(HomeScene scene, ObstacleQuestsController controller)
        {
            Scene = scene;
            Controller = controller;
        }

        public virtual void SelectObstacle(Obstacle obstacle)
        {
        }

        public virtual void AddActionButtons(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
        }

        public virtual void ShowObstacleInfo(Obstacle obstacle)
        {
        }

        /// <summary>
        /// sceneActived is the scene's active state at removal time, so a handler can skip
        /// animation when the scene is not shown.
        /// </summary>
        public virtual void ObstacleRemoved(Obstacle obstacle, GameObject obstacleModel, bool sceneActived)
        {
        }

        public void ShowQuestDialog(int questId, System.Action onDone = null)
        {
            ObstacleQuestsController.ShowQuestDialog(questId, onDone);
        }

        public bool IsQuestDialogShown(int questId)
        {
            return ObstacleQuestsController.IsQuestDialogShown(questId);
        }

        /// <summary>
        /// A null obstacle is ignored, so a lookup that found nothing moves nothing.
        /// </summary>
        public void MoveCameraTo(Obstacle obstacle, bool correctHeight = true)
        {
            if (obstacle == null)
            {
                return;
            }
            if (correctHeight)
            {
                Share.Graphics.Camera3D.MoveToWithCorrectHeight(obstacle.Position);
            }
            else
            {
                Share.Graphics.Camera3D.MoveTo(obstacle.Position);
            }
        }

        public void MoveCameraTo(int obstacleDescriptionId, bool correctHeight = true)
        {
            // Looks up the first city obstacle with this description id; if that lookup gives
            // null, the overload above does nothing.
            MoveCameraTo(Share.City.Obstacles.GetFirst(obstacleDescriptionId), correctHeight);
        }

        public void Deselect()
        {
            // Selection is cleared only when an obstacle is selected; other selected objects are
            // left alone.
            if (Scene != null && Scene.SelectedCityObject is Obstacle)
            {
                Scene.SelectNone();
            }
        }

        public Container<IComponent> GetObstacleContainer(int obstacleDescriptionId)
        {
            return Scene.GetObstacleContainer(obstacleDescriptionId);
        }

        public Container<IComponent> GetObstacleContainer(Obstacle obstacle)
        {
            return Scene.GetObstacleContainer(obstacle);
        }
    }
}
