/*
 * Runs the ship wreckage quest across the wreck and its three part obstacles. The first selection
 * of the wreck opens the first dialog, which then points the camera and a tutorial arrow at a
 * remaining part. After that, parts offer Collect, and each collected part is animated into the
 * wreck model before a dialog asks for more or says all are collected. With no parts left the
 * wreck offers Tank Up, and removing it shows the final dialog. Progress comes from which part
 * obstacles still exist plus the PlayerPrefs dialog flags.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Ui.Home;
using System.Collections.Generic;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.ObstacleQuests
{
    public class QuestShipWreckage : ObstacleQuestBase
    {
        /// <summary>
        /// Quest dialog ids for each stage of this quest.
        /// </summary>
        private const int DialogNotStarted = 300000;

        private const int DialogFirst = 300010;

        private const int DialogGotoPart = 300020;

        private const int DialogPartSelected = 300030;

        private const int DialogNeedMoreParts = 300040;

        private const int DialogAllCollected = 300050;

        private const int DialogDone = 300060;

        /// <summary>
        /// Set when selecting the wreck opened the first dialog; ShipActions reads and clears it so
        /// Talk is hidden only for that selection.
        /// </summary>
        private bool _skipInfoBtn;

        /// <summary>
        /// Parts whose selected dialog was already shown this session; it is not persisted.
        /// </summary>
        private HashSet<int> _dialogsPartSelected;

        /// <summary>
        /// The quest counts as started once the first dialog has been recorded as shown.
        /// </summary>
        public bool ShipWreckageQuestStarted
        {
            get
            {
                return IsQuestDialogShown(DialogFirst);
            }
        }

        public QuestShipWreckage(HomeScene scene, ObstacleQuestsController controller) : base(scene, controller)
        {
        }

        public override void SelectObstacle(Obstacle obstacle)
        {
            if (obstacle.DescriptionId == QuestsUtils.ShipWreckageId)
            {
                // Parts remain: only the first selection before the quest starts opens the first
                // dialog, chaining into DialogFirst2 when it closes.
                if (GetNextWreckagePart() != null)
                {
                    if (!ShipWreckageQuestStarted)
                    {
                        _skipInfoBtn = true;
                        ShowQuestDialog(DialogFirst, DialogFirst2);
                    }
                }
                else if (!IsQuestDialogShown(DialogAllCollected))
                {
                    // No parts left: the all-collected dialog opens only if it was never shown.
                    ShowQuestDialog(DialogAllCollected);
                }
            }
            else if (ShipWreckageQuestStarted && SetDialogSelected(obstacle))
            {
                // SetDialogSelected is true only the first time a part is seen this session, so
                // each part's dialog appears once.
                ShowQuestDialog(DialogPartSelected);
            }
        }

        public override void AddActionButtons(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            if (obstacle.DescriptionId == QuestsUtils.ShipWreckageId)
            {
                ShipActions(obstacle, layerActionButtons);
            }
            else
            {
                PartActions(obstacle, layerActionButtons);
            }
        }

        public override void ShowObstacleInfo(Obstacle obstacle)
        {
            if (obstacle.DescriptionId == QuestsUtils.ShipWreckageId)
            {
                Obstacle nextPart = GetNextWreckagePart();
                if (nextPart != null)
                {
                    // Deselects the wreck before pointing at the next part.
                    Deselect();
                    DialogFirst2();
                }
                else
                {
                    ShowQuestDialog(DialogAllCollected);
                }
            }
            else if (!ShipWreckageQuestStarted)
            {
                // Parts clicked before the quest starts show the not-started dialog.
                ShowQuestDialog(DialogNotStarted);
            }
        }

        public override void ObstacleRemoved(Obstacle obstacle, UnityEngine.GameObject obstacleModel, bool sceneActived)
        {
            // When the scene is not active there is no animation or dialog: a removed part only
            // refreshes the wreck model, and a removed wreck does nothing.
            if (!sceneActived)
            {
                if (obstacle.DescriptionId != QuestsUtils.ShipWreckageId)
                {
                    UpdateShipModel();
                }
                return;
            }
            if (obstacle.DescriptionId == QuestsUtils.ShipWreckageId)
            {
                AnimationQuestDone();
            }
            else
            {
                AnimateCollectPart(obstacle);
            }
        }

        private void PartActions(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            if (ShipWreckageQuestStarted)
            {
                // Once started, parts offer a Collect button with their collect cost.
                layerActionButtons.ShowRemoveObstacle(obstacle.Description.CollectCost, (LangUtils.Lang("Selection.Collect")), Share.PrefabLinks.UiLinks.Sprites.ActionBuild);
            }
            else
            {
                layerActionButtons.ShowAction(BuildingActionType.Talk);
            }
        }

        private void ShipActions(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            if (!_skipInfoBtn)
            {
                layerActionButtons.ShowAction(BuildingActionType.Talk);
            }
            _skipInfoBtn = false;
            // Tank Up is offered only when no wreckage part is left.
            if (GetNextWreckagePart() == null)
            {
                layerActionButtons.ShowRemoveObstacle(obstacle.Description.CollectCost, (LangUtils.Lang("Selection.TankUp")), Share.PrefabLinks.GetResourceSprite(ResourceId.Steam));
            }
        }

        private void AnimateCollectPart(Obstacle obstacle)
        {
            ObstacleShipWreckageComponent container = GetObstacleShipWreckageComponent();
            ObstacleShipWreckagePart part = GetShipPartModel(obstacle.DescriptionId);
            // If the wreck component or the part model is missing, the model is refreshed and the
            // follow-up dialog shown at once, so the quest still moves on.
            if (container != null && part != null)
            {
                container.AnimateCollect(PartIndex(obstacle), part, DialogPartCollect);
            }
            else
            {
                UpdateShipModel();
                DialogPartCollect();
            }
        }

        private void DialogPartCollect()
        {
            // If parts remain, asks for more and moves the camera to the next part when the dialog
            // closes; otherwise announces all collected and moves the camera to the wreck.
            if (GetNextWreckagePart() != null)
            {
                ShowQuestDialog(DialogNeedMoreParts, MoveCametaToNextPart);
            }
            else
            {
                ShowQuestDialog(DialogAllCollected);
                MoveCameraTo(QuestsUtils.ShipWreckageId, true);
            }
        }

        private void DialogFirst2()
        {
            // Does nothing when the home scene is inactive. Marking the part selected stops
            // DialogPartSelected from repeating when the player then taps it.
            if (Scene.Active)
            {
                Obstacle nextPart = GetNextWreckagePart();
                if (nextPart != null)
                {
                    SetDialogSelected(nextPart);
                    MoveCameraTo(nextPart);
                    ShowQuestDialog(DialogGotoPart);
                    Share.PrimaryScenes.HomeScene.TutorialArrow(nextPart, true, true);
                }
            }
        }

        private void MoveCametaToNextPart()
        {
            MoveCameraTo(GetNextWreckagePart());
        }

        private void AnimationQuestDone()
        {
            ShowQuestDialog(DialogDone);
        }

        private void UpdateShipModel()
        {
            ObstacleShipWreckageComponent container = GetObstacleShipWreckageComponent();
            if (container != null)
            {
                container.UpdateModel();
            }
        }

        private ObstacleShipWreckageComponent GetObstacleShipWreckageComponent()
        {
            Container<IComponent> container = GetObstacleContainer(QuestsUtils.ShipWreckageId);
            return container == null ? null : container.Get<ObstacleShipWreckageComponent>();
        }

        private ObstacleShipWreckagePart GetShipPartModel(int obstacleDescriptionId)
        {
            Container<IComponent> container = GetObstacleContainer(obstacleDescriptionId);
            if (container != null)
            {
                ObstacleModelComponent model = container.Get<ObstacleModelComponent>();
                if (model != null)
                {
                    return model.Root.GetComponentInChildren<ObstacleShipWreckagePart>();
                }
            }
            return null;
        }

        private int PartIndex(Obstacle obstacle)
        {
            // Part1 and any unlisted id give index 0.
            switch (obstacle.DescriptionId)
            {
                case QuestsUtils.ShipWreckagePart2:
                    return 1;
                case QuestsUtils.ShipWreckagePart3:
                    return 2;
                default:
                    return 0;
            }
        }

        private bool SetDialogSelected(Obstacle obstacle)
        {
            if (_dialogsPartSelected == null)
            {
                _dialogsPartSelected = new HashSet<int>();
            }
            // HashSet.Add returns false for an id already present, which is what makes the dialog
            // one-shot.
            return _dialogsPartSelected.Add(obstacle.DescriptionId);
        }

        private static Obstacle GetNextWreckagePart()
        {
            // First remaining obstacle among the wreckage parts; null once all are gone.
            return Share.City.Obstacles.GetFirst(QuestsUtils.WreckageParts);
        }
    }
}
