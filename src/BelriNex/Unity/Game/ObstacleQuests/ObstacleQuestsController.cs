/*
 * Routes obstacle selection, info, removal and action-button requests to the quest handler
 * registered for the obstacle's description id. Obstacles with no handler get the default remove
 * button, or a logged warning when info is asked for. The handler map is built on first lookup,
 * and the ship wreckage and its three parts share one handler instance, so its per-session state
 * covers all four. Whether a quest dialog was shown is stored in PlayerPrefs under a key built
 * from the user id and quest id.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.ObstacleQuests
{
    public class ObstacleQuestsController
    {
        public readonly HomeScene Scene;

        /// <summary>
        /// Null until the first GetObstacleQuest call builds it.
        /// </summary>
        private Dictionary<int, ObstacleQuestBase> _obstacleQuests;

        public ObstacleQuestsController(HomeScene scene)
        {
            Scene = scene;
        }

        public static bool IsObstacleQuest(int obstacleDescriptionId)
        {
            // Linear search of the static id list; it does not touch the handler map.
            return Array.IndexOf(ObstaclesInQuests, obstacleDescriptionId) >= 0;
        }

        public ObstacleQuestBase GetObstacleQuest(int obstacleDescriptionId)
        {
            if (_obstacleQuests == null)
            {
                _obstacleQuests = new Dictionary<int, ObstacleQuestBase>();
                // One instance is registered under four ids, so state held in it is shared across
                // the wreck and all its parts.
                var wreckage = new QuestShipWreckage(Scene, this);
                _obstacleQuests.Add(QuestsUtils.ShipWreckageId, wreckage);
                _obstacleQuests.Add(QuestsUtils.ShipWreckagePart1, wreckage);
                _obstacleQuests.Add(QuestsUtils.ShipWreckagePart2, wreckage);
                _obstacleQuests.Add(QuestsUtils.ShipWreckagePart3, wreckage);
                var observatory = new QuestObservatory(Scene, this);
                _obstacleQuests.Add(QuestsUtils.ObservatoryId, observatory);
            }
            ObstacleQuestBase quest;
            // Unknown ids leave quest null, which callers treat as no handler.
            _obstacleQuests.TryGetValue(obstacleDescriptionId, out quest);
            return quest;
        }

        public static void ShowQuestDialog(int questId, System.Action onDone = null)
        {
            // The flag is written before the dialog opens, so IsQuestDialogShown is already true
            // while the dialog is still on screen.
            PlayerPrefs.SetInt(QuestPrefsKey(questId), 1);
            Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, questId, false, null, onDone);
        }

        public static bool IsQuestDialogShown(int questId)
        {
            // A missing key reads as 0, so a quest never shown returns false.
            return PlayerPrefs.GetInt(QuestPrefsKey(questId)) > 0;
        }

        public void SelectObstacle(Obstacle obstacle)
        {
            ObstacleQuestBase quest = GetObstacleQuest(obstacle.DescriptionId);
            if (quest != null)
            {
                quest.SelectObstacle(obstacle);
            }
        }

        public void ShowObstacleInfo(Obstacle obstacle)
        {
            ObstacleQuestBase quest = GetObstacleQuest(obstacle.DescriptionId);
            if (quest != null)
            {
                quest.ShowObstacleInfo(obstacle);
            }
            else
            {
                Debug.LogWarning("Show info about unknown obstacle=" + obstacle);
            }
        }

        public void ObstacleRemoved(Obstacle obstacle, Cost reward, ObstacleModelComponent modelComponent)
        {
            ObstacleQuestBase quest = GetObstacleQuest(obstacle.DescriptionId);
            if (quest != null)
            {
                // The model may be null when no model component was passed; Scene.Active tells the
                // handler whether to animate.
                quest.ObstacleRemoved(obstacle, modelComponent != null ? modelComponent.Model : null, Scene.Active);
            }
        }

        public void AddActionButtons(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            ObstacleQuestBase quest = GetObstacleQuest(obstacle.DescriptionId);
            if (quest != null)
            {
                quest.AddActionButtons(obstacle, layerActionButtons);
            }
            else
            {
                AddDefaultRemoveObstacleAction(obstacle, layerActionButtons);
            }
        }

        private void AddDefaultRemoveObstacleAction(Obstacle obstacle, SelectionLayer layerActionButtons)
        {
            // Flying obstacles get a removal action showing the reward resource icon; others get
            // the usual removal button with their collect cost.
            if (ObstacleUtils.IsFlyingObstacle(obstacle))
            {
                layerActionButtons.ShowAction(BuildingActionType.RemoveFlyingObstacle, Share.PrefabLinks.GetResourceSprite(obstacle.Description.RewardResource));
            }
            else
            {
                layerActionButtons.ShowRemoveObstacle(obstacle.Description.CollectCost);
            }
        }

        private static string QuestPrefsKey(int questId)
        {
            string clientUserId;
            // Without a client user the key uses "unknown", so all such sessions share one set of
            // flags; with user id u and quest 300010 the key is "ObstacleQuests_u_300010".
            if (Share.Client != null && Share.Client.User != null)
            {
                clientUserId = Share.Client.User.Id.ToString();
            }
            else
            {
                clientUserId = "unknown";
            }
            return "ObstacleQuests_" + clientUserId + "_" + questId;
        }

        /// <summary>
        /// Holds the same five ids that GetObstacleQuest registers; IsObstacleQuest checks this
        /// list.
        /// </summary>
        private static readonly int[] ObstaclesInQuests = new int[5] { QuestsUtils.ShipWreckageId, QuestsUtils.ShipWreckagePart1, QuestsUtils.ShipWreckagePart2, QuestsUtils.ShipWreckagePart3, QuestsUtils.ObservatoryId };
    }
}
