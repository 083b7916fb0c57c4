/*
 * Queues congratulation messages for finished buildings, quests and achievements and shows them
 * one at a time over an NPC image. Show loads the sprite and then activates the layer. Each
 * activation fades an item in, keeps it for a set time or until clicked, fades it out and takes
 * the next. When both queues are empty the layer closes and calls the stored callback. Init must
 * run before Add, Show, HasItems or Count because it creates the queues, and _nextMessageTime
 * coordinates Update, clicks and the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class CongratulationsLayer : UiLayerBase
    {
        public Image NpcImage;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;
        public CanvasGroup Group;

        private Action _onClose;

        private const float OneMessageDuration = 3f;
        private const float OneMessageDurationFast = 1.5f;
        /// <summary>
        /// Chosen once per activation from the queue size; see ActiveChanged.
        /// </summary>
        private float _currentMessageDuration;

        private const float ShowSpeed = 1.5f;
        private const float HideSpeed = 3f;

        private Queue<CongratulationItem> _buildQueue;
        private Queue<CongratulationItem> _achievementsQueue;
        /// <summary>
        /// Below 0 nothing switches; above 0 it is the time when Update auto-advances, and clicks
        /// are accepted; 0 makes Update advance on its next frame.
        /// </summary>
        private float _nextMessageTime = -1f;

        public void Init()
        {
            _buildQueue = new Queue<CongratulationItem>();
            _achievementsQueue = new Queue<CongratulationItem>();
        }

        public static bool CongratulationsEnabled()
        {
            // Debug builds skip congratulations only when DisableDebugCongratulations is set; the
            // editor and the tutorial never show them, and release builds also need SplitUtils to
            // enable them.
            return (!Share.IsDebug || !DisableDebugCongratulations)
                && !Share.IsEditor
                && (SplitUtils.CongratulationsEnabled() || Share.IsDebug)
                && !QuestsUtils.InTutorial();
        }

        public static bool DisableDebugCongratulations { get; set; }

        public void Awake()
        {
            if (Group == null)
            {
                // Falls back to the CanvasGroup on the same object when none is assigned.
                Group = GetComponent<CanvasGroup>();
            }
        }

        public override void OnSceneActivated()
        {
            Active = false;
        }

        public override void OnSceneDeactivated()
        {
            base.OnSceneDeactivated();
            Active = false;
        }

        public void OnClick()
        {
            if (CanSwitchOrClose())
            {
                SwitchToNext();
            }
        }

        public bool CanSwitchOrClose()
        {
            return _nextMessageTime > 0;
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);

            if (value)
            {
                _nextMessageTime = -1f;
                // A single queued item stays for 3 seconds; when more are queued, each gets 1.5
                // seconds.
                _currentMessageDuration = Count() <= 1 ? OneMessageDuration : OneMessageDurationFast;
                UpdateAlpha(0f);
                // Moving to the last sibling draws the layer above the other children of its
                // parent.
                transform.SetAsLastSibling();
                // The first item is shown one frame after activation.
                StartCoroutine(Delay(ShowNext));
            }
            else
            {
                _nextMessageTime = -1f;
                Loading = false;
                // Deactivation cancels any running fade and resets the timer so nothing advances
                // later.
                StopAllCoroutines();
                UnloadSprites();
            }
        }

        private IEnumerator Delay(Action onComplete)
        {
            yield return null;
            if (onComplete != null) onComplete();
        }

        private void ShowNext()
        {
            if (FillNext())
            {
                StartCoroutine(DoShowAnimation());
            }
            else
            {
                // Sets the timer to 0, so when an item could not be filled, Update moves on to the
                // next one on the following frame.
                _nextMessageTime = 0f;
            }
        }

        public void SwitchToNext()
        {
            // Blocks clicks and the timer until the next item has faded in.
            _nextMessageTime = -1f;
            StartCoroutine(DoHideAnimation(ShowNext));
        }

        private IEnumerator DoShowAnimation()
        {
            AudioSounds.BldDone.Play();
            float alpha = 0f;
            UpdateAlpha(alpha);
            // At 1.5 per second the fade-in takes about 0.67 seconds, and the display timer starts
            // only after it ends.
            while (alpha <= 1f)
            {
                alpha += Time.deltaTime * ShowSpeed;
                UpdateAlpha(Mathf.Clamp01(alpha));
                yield return null;
            }
            _nextMessageTime = Time.time + _currentMessageDuration;
        }

        private IEnumerator DoHideAnimation(Action onComplete)
        {
            float alpha = Group.alpha;
            // The fade-out starts from the current alpha at 3 per second, about 0.33 seconds from
            // fully visible, before the callback runs.
            while (alpha >= 0f)
            {
                alpha -= Time.deltaTime * HideSpeed;
                UpdateAlpha(Mathf.Clamp01(alpha));
                yield return null;
            }
            if (onComplete != null) onComplete();
        }

        private void UpdateAlpha(float t)
        {
            Group.alpha = t;
        }

        private bool FillNext()
        {
            CongratulationItem item;
            if (!Dequeue(out item))
            {
                // An empty queue ends the sequence here by deactivating the layer and running the
                // close callback.
                Close();
                return false;
            }

            bool filled;
            switch (item.Type)
            {
                case CongratulationType.BuildingConstructed:
                    Building building = item.Building;
                    int Level = item.BuildingLevel;
                    filled = building != null;
                    if (filled)
                    {
                        // A first level or a Builder building gets the build text; higher levels
                        // get the upgrade text with the level.
                        Title.text = Level <= 1 || building.Description.SpecialType == SpecialBuilding.Builder
                            ? LangUtils.Lang("Push.Build", building.Description.DisplayName())
                            : LangUtils.Lang("Push.Upgrade", building.Description.DisplayName(), Level);
                        Description.text = LangUtils.Lang("Achievements.Congratulations.Builder");
                    }
                    break;
                case CongratulationType.QuestCompleted:
                    // A quest id of 0 or less counts as unfilled and is skipped.
                    filled = item.QuestId > 0;
                    if (filled)
                    {
                        Title.text = LangUtils.Lang("Achievements.Congratulations.Completed");
                        Description.text = SocnetUtils.GetBaseQuestDescription(item.QuestId);
                    }
                    break;
                case CongratulationType.AchievementCompleted:
                    AchievementId achievementId = item.AchievementId;
                    // Ids outside the configured achievement list are logged and skipped instead
                    // of shown.
                    if ((int)achievementId >= Share.ConfigCity.Achievement.Achievements.Length)
                    {
                        Debug.LogError("No Achievement with id: " + achievementId + ", check config to ensure the achievement is added properly");
                        filled = false;
                    }
                    else
                    {
                        filled = true;
                        Title.text = LangUtils.Lang("Achievements.Completed");
                        Description.text = SocnetUtils.GetAchievementDescription(achievementId, item.AchievementLevel);
                    }
                    break;
                default:
                    filled = false;
                    break;
            }

            return filled;
        }

        private bool Dequeue(out CongratulationItem item)
        {
            // Building items always go before quest and achievement items, which share one queue
            // in arrival order.
            if (_buildQueue.Count > 0)
            {
                item = _buildQueue.Dequeue();
                return true;
            }
            if (_achievementsQueue.Count > 0)
            {
                item = _achievementsQueue.Dequeue();
                return true;
            }
            item = new CongratulationItem();
            return false;
        }

        public void Update()
        {
            // Runs only while a display timer is set and has passed.
            if (_nextMessageTime >= 0 && Time.time > _nextMessageTime)
            {
                SwitchToNext();
            }
        }

        private void Close()
        {
            Active = false;
            if (_onClose != null) _onClose();
        }

        public void Show(Action onClose = null)
        {
            // The callback is replaced even when the layer is already active, so the latest caller
            // is notified on close.
            _onClose = onClose;
            if (Active) return;

            // The Loading flag keeps repeated calls from starting a second sprite load.
            if (HasItems() && !Loading)
            {
                LoadSpritesAndActivate();
            }
        }

        public bool HasItems()
        {
            return _buildQueue.Count > 0 || _achievementsQueue.Count > 0;
        }

        public int Count()
        {
            return _buildQueue.Count + _achievementsQueue.Count;
        }

        public void Add(Building building)
        {
            // The level is copied now, so the message shows the level the building had when it was
            // added.
            AddToQueue(new CongratulationItem { Type = CongratulationType.BuildingConstructed, Building = building, BuildingLevel = building.Level }, ref _buildQueue);
        }

        public void Add(int completedQuestId)
        {
            AddToQueue(new CongratulationItem { Type = CongratulationType.QuestCompleted, QuestId = completedQuestId }, ref _achievementsQueue);
        }

        public void Add(AchievementId completedAchievementId, int level)
        {
            AddToQueue(new CongratulationItem { Type = CongratulationType.AchievementCompleted, AchievementId = completedAchievementId, AchievementLevel = level }, ref _achievementsQueue);            
        }

        private void AddToQueue(CongratulationItem item, ref Queue<CongratulationItem> queue)
        {
            queue.Enqueue(item);
        }

        private void LoadSpritesAndActivate()
        {
            Loading = true;
            const string charNpc = "helper_1";
            Share.ImageManager.LoadNpcSprite(charNpc, NpcImage, () =>
            {
                Loading = false;
                // Activation waits until the NPC sprite has finished loading.
                Active = true;
            });
        }

        private void UnloadSprites()
        {
            Share.ImageManager.UnloadSpriteFromImage(NpcImage, false);
        }

        public bool Loading { get; private set; }
    }
}
