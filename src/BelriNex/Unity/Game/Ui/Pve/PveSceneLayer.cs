/*
 * Drives the heads-up layer of the PVE sailing scene. Init stores the scene's callbacks, and the
 * button handlers and the Return hotkey forward to them. While the layer is active, the quest list
 * is rebuilt from the taken PVE quests, corrected by the animator's new events, and existing
 * buttons are reused where possible. The layer also shows the throttled immediate-completion cost
 * and the experience bar. It flies collected resources to the ship hold or the resources panel,
 * and it switches widgets between the demo, tutorial and normal layouts.
 */
using System; using System.Collections.Generic; using System.Linq; using TMPro;
using Common.Geometry;
using BelriNex.Model.Config; using BelriNex.Model.Pve; using BelriNex.Model.Types; using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Common;
using UnityEngine; using UnityEngine.UI; using Unity.GameEngine; using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Pve
{
    public class PveSceneLayer : UiLayerBase, ICollectResources2D
    {
        #region variables
        public GameObject HomeButton;
        public GameObject StartButton;
        public GameObject StopButton;
        public GameObject FastButton;
        public GameObject DemoNextIslandButton;
        public GameObject SailControls;
        public GameObject Dark;

        public UserLabelScript User;
        public TextMeshProUGUI ImmediateCost;
        public Image ExperienceBar;
        /// <summary>
        /// Created in Init and used only while the layer is active, so that experience gains fill
        /// the bar smoothly over up to 1.3 s.
        /// </summary>
        private UiProgressSmoothFiller _experienceFiller;
        public ResourcesPanelController ResourcesController;
        public Transform Quests;
        public ScrollRect QuestsScroll;
        public GameObject QuestButtonPrefab;
        public PveShipHoldInfo ShipInfo;
        public PvePathInfo PathInfo;
        public GameObject BackButtonTutorialArrow;
        public GameObject StartButtonTutorialArrow;
        public GameObject StartButtonShine;
        public GameObject ResetCamera;
        public GameObject FindMe;

        private Action _onGoHome;
        private Action _onStart;
        private Action _onStop;
        private Action _onImmediate;
        private Action<Int32> _onQuestInfo;
        private Action _onNextIsland;
        private Func<Boolean> _cameraMoving;

        /// <summary>
        /// Cached state, so the cost label's color is assigned only when affordability changes;
        /// _costColor is the label's own color, captured in Init.
        /// </summary>
        private Boolean _prevCostRed;
        private Color _costColor;

        /// <summary>
        /// Starts at -1 so the first computed cost differs from it and the label text is written
        /// once.
        /// </summary>
        private Int32 _prevCost = -1;
        private Single _nextUpdate;

        /// <summary>
        /// Starts at -1 so the first UpdateExperienceBar call after entering the scene passes its
        /// early-return check.
        /// </summary>
        private Int64 _currentExperience = -1;
        /// <summary>
        /// Time.time deadline for hiding the start-button arrow and shine; 0 means no timed arrow
        /// is pending.
        /// </summary>
        private Single _hideStartButtonTutorialArrow;
        #endregion

        #region Properties
        protected override Boolean HaveCloseAnimation { get { return false; }}
        #endregion

        #region Public Members
        /// <summary>
        /// Must run before the first Update, because Update invokes _cameraMoving without a null
        /// check.
        /// </summary>
        public void Init(Action onGoHome, Action onStart, Action onStop, Action onImmediate, Action<Int32> onQuestInfo, Action onNextIsland, Func<Boolean> cameraMoving) {
            _onGoHome = onGoHome;
            _onStart = onStart;
            _onStop = onStop;
            _onImmediate = onImmediate;
            _onQuestInfo = onQuestInfo;
            _onNextIsland = onNextIsland;
            _cameraMoving = cameraMoving;
            _costColor = ImmediateCost.color;
            _experienceFiller = new UiProgressSmoothFiller { FillerImage = ExperienceBar, MaxFillTime = 1.3f };
            ResourcesController.GemsClick += GemsClick;
        }

        protected override void OnEnterSceneStack() {
            base.OnEnterSceneStack();
            User.SetUser(Share.Client.Auth.User, null, null);
            User.SetInteractableForUser(true);
            UpdateExperienceBar();
            ResourcesController.InstantUpdate();
        }

        private void GemsClick() {
            if (!QuestsUtils.InTutorial()) {
                Share.PrimaryScenes.ShopScene.ShowTreasureCategory();
            }
        }

        public void UpdateInfo(bool showStartButton, bool showStopButton, bool showFastButton, bool showUnitsButton) {
            StartButton.SetActive(showStartButton);
            StopButton.SetActive(showStopButton);
            FastButton.SetActive(showFastButton);
            ShipInfo.UpdatePlusButton(showUnitsButton);
            // The demo button is optional, so it is null-checked; it is shown only in demo mode.
            if (DemoNextIslandButton != null) DemoNextIslandButton.SetActive(Share.IsDemo);
        }

        /// <summary>
        /// Recomputes at most once every 0.5 s and only while the fast button is shown. For
        /// example, after an update at 10.0 s, a call at 10.3 s does nothing, and the next
        /// recompute happens on the first call after 10.5 s.
        /// </summary>
        public void UpdateImmediateCost() {
            var time = Time.time;
            if (time > _nextUpdate && FastButton.activeSelf) {
                _nextUpdate = time + 0.5f;
                var cost = Share.User.Pve.Map.Path.ImmediateCompleteCost(withExploring: true).Value;
                if (_prevCost != cost) {
                    _prevCost = cost;
                    ImmediateCost.text = cost.ToString();
                }
                // Red only when the cost is strictly greater than the gems held, so a cost equal
                // to the gem count shows the normal color.
                var cr = cost > Share.City.Resources.Value[ResourceId.Gems];
                if (_prevCostRed != cr) {
                    _prevCostRed = cr;
                    ImmediateCost.color = cr ? ConfigGraphics.UiLightRedColor : _costColor;
                }
            }
        }
        #endregion

        #region Scene
        public override void OnSceneActivated() { }

        protected override void ActiveChanged(bool value) {
            if (value) {
                UpdateQuests();
                // Both hotkeys are tied to this gameObject, so RemoveAllForLayer drops them
                // together when the layer deactivates.
                Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnKey, gameObject);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.R, OnResetCamera, gameObject);
            } else {
                Share.Hotkeys.RemoveAllForLayer(gameObject);
            }
        }

        public void Update() {
            // The reset-camera button appears only when the camera is at rest and is rotated
            // outside the tutorial; SetActive is called only on a change.
            var resetActive = !_cameraMoving() && CameraUtilsEx.RotatedAndNotTutorial;
            if (ResetCamera.activeSelf != resetActive) {
                ResetCamera.SetActive(resetActive);
            }
            // Handles the timed arrow started by ShowStartButtonTutorialArrowWhile, hiding it on
            // the first frame at or after the deadline.
            if (_hideStartButtonTutorialArrow > 0 && _hideStartButtonTutorialArrow <= Time.time) {
                _hideStartButtonTutorialArrow = 0;
                StartButtonTutorialArrow.SetActive(false);
                StartButtonShine.SetActive(false);
            }
        }

        /// <summary>
        /// Starts from the ids of the taken PVE quests and replays the animator's new events in
        /// order. A completion adds the quest id back, and a take removes one occurrence of it.
        /// Quests absent from config, or not PVE, are ignored.
        /// </summary>
        public List<Int32> CurrentQuests() {
            var result = QuestsUtils.TakenPve().Select(q => q.Id).ToList();
            foreach (var ev in Share.PveAnimator.GetNewEventsAll()) {
                if (ev.Content is QuestComplete) {
                    var questId = ((QuestComplete)ev.Content).Quest;
                    var q = Share.ConfigCity.Quest[questId];
                    if (q != null && Share.ConfigCity.Quest[questId].IsPve()) {
                        result.Add(questId);
                    }
                }
                else if (ev.Content is QuestTaken) {
                    var questId = ((QuestTaken)ev.Content).Quest;
                    var q = Share.ConfigCity.Quest[questId];
                    if (q != null && Share.ConfigCity.Quest[questId].IsPve()) {
                        result.Remove(questId);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search over the quest buttons; returns null when no child shows that quest.
        /// </summary>
        public PveQuestButton QuestButton(Int32 quest) {
            for (var i = 0; i < Quests.childCount; i++) {
                var behaviour = Quests.GetChild(i).GetComponent<PveQuestButton>();
                if (behaviour.QuestId == quest) return behaviour;
            }
            return null;
        }

        /// <summary>
        /// Reconciles buttons with quests in three passes. Buttons whose quest is still current are
        /// kept. Each remaining quest then takes over a leftover button whose quest appears in its
        /// previous-quest list, and that button shines. Buttons still unmatched play their finish
        /// animation, and quests still unmatched get new buttons.
        /// </summary>
        public void UpdateQuests() {
            var currentQuests = CurrentQuests();
            var buttonsForReuse = new List<PveQuestButton>();
            for (int i = 0; i < Quests.childCount; i++) {
                var button = Quests.GetChild(i).GetComponent<PveQuestButton>();
                // Buttons already marked Removed are left out of reuse, so a quest shown only by
                // such a button gets a fresh button.
                if (button.Removed) continue;
                buttonsForReuse.Add(button);
            }
            // Walks backwards so that RemoveAt(i) shifts only entries that were already visited.
            for (var i = currentQuests.Count - 1; i >= 0; i--) {
                int questId = currentQuests[i];
                foreach (var button in buttonsForReuse) {
                    if (button.QuestId == questId) {
                        currentQuests.RemoveAt(i);
                        // Removing from the list being enumerated is only safe because the loop
                        // breaks right after, before the enumerator advances again.
                        buttonsForReuse.Remove(button);
                        break;
                    }
                }
            }
            if (buttonsForReuse.Count > 0) {
                for (var i = currentQuests.Count - 1; i >= 0; i--) {
                    var questId = currentQuests[i];
                    var previousQuests = QuestsUtils.PreviousPveList(questId);
                    PveQuestButton minButton = null;
                    int minIndex=Int32.MaxValue;
                    for (var j = 0; j < buttonsForReuse.Count; j++) {
                        var b = buttonsForReuse[j];
                        // Buttons whose quest is not among the previous quests are skipped. ci
                        // counts from the end of the list, so the candidate found latest in it
                        // wins. For example, with previous [5, 7, 9] and buttons for 5 and 9, ci
                        // is 3 and 1, so the button for 9 is reused.
                        var bi = previousQuests.IndexOf(b.QuestId);
                        if (bi < 0) continue;
                        var ci = previousQuests.Count-bi;
                        if (ci < minIndex) {
                            minIndex = ci;
                            minButton = b;
                        }
                    }
                    if (minButton != null) {
                        minButton.Set(questId);
                        currentQuests.RemoveAt(i);
                        buttonsForReuse.Remove(minButton);
                        minButton.AnimateShine();
                    }
                }
            }

            
            foreach (var button in buttonsForReuse) {
                button.AnimateFinish();
            }
            buttonsForReuse.Clear();
            foreach (var questId in currentQuests) {
                var go = Instantiate(QuestButtonPrefab);
                var b = go.GetComponent<PveQuestButton>();
                // Created inactive and parented without keeping world position; Set's callback
                // activates it once it is filled.
                b.gameObject.SetActive(false);
                b.transform.SetParent(Quests, false);
                b.OnInfoAction = _onQuestInfo;
                // The lambda captures this iteration's b, so each callback activates its own
                // button.
                b.Set(questId, () => b.gameObject.SetActive(true));
                b.AnimateCreated();
            }
        }
        #endregion

        #region resources
        public void ShowResourceCollectEffect2D(ResourceId resourceId, Int32 count, Vector position, Boolean toHold = false) {
            // Converts a map cell to its view-space center before delegating to the overload that
            // takes a Unity position.
            ShowResourceCollectEffect2D(resourceId, count, ViewPve.CellCenter2View(position), toHold);
        }

        public void ShowResourceCollectEffect2D(ResourceId resourceId, Int32 count, Vector3 unityPosition) {
            ShowResourceCollectEffect2D(resourceId, count, unityPosition, false);
        }

        /// <summary>
        /// Does nothing while the layer is inactive. With toHold, the target is the ship-hold slot,
        /// and only Gold and Steam get an icon animation. Otherwise the resources-panel holder
        /// supplies both the target and the animation; when no holder exists, null target and
        /// animation are passed on.
        /// </summary>
        public void ShowResourceCollectEffect2D(ResourceId resourceId, Int32 count, Vector3 unityPosition, Boolean toHold) {
            if (!Active) return;
            RectTransform arrivingTransform = null;
            Action startAnim = null;
            if (toHold) {
                arrivingTransform = ShipInfo.GetResourceTransform(resourceId);
                switch (resourceId) {
                    case ResourceId.Gold: startAnim = ShipInfo.AnimateGold; break;
                    case ResourceId.Steam: startAnim = ShipInfo.AnimateSteam; break;
                }
            } else {
                var holder = ResourcesController[resourceId];
                if (holder != null) {
                    arrivingTransform = holder.ResourceArrivingPosition;
                    startAnim = holder.AnimateIcon;
                }
            }
            ResourceCollectingUtils.RunCollectingEffect(
                this.RectTransform(), arrivingTransform, unityPosition, resourceId, count, startAnim);
        }
        #endregion

        #region Actions
        public void OnClickButtonGoHome() {
            if (_onGoHome != null) _onGoHome();
        }

        public void OnClickButtonStart() {
            // Pressing start cancels a pending timed arrow at once, instead of waiting for Update
            // to hide it.
            if (_hideStartButtonTutorialArrow > 0) {
                _hideStartButtonTutorialArrow = 0;
                StartButtonTutorialArrow.SetActive(false);
                StartButtonShine.SetActive(false);
            }
            if (_onStart != null) _onStart();
        }

        public void OnClickButtonStop() {
            if (_onStop != null) _onStop();
        }

        public void OnClickButtonImmediate() {
            if (_onImmediate != null) _onImmediate();
        }

        public void OnResetCamera() {
            CameraUtilsEx.ToDefault();
        }

        public void OnCameraToNextIsland() {
            if (_onNextIsland != null) _onNextIsland();
        }

        public void OnFindMe() {
            Share.PrimaryScenes.PveScene.CenterCameraOnMyShip(false, 5f);
        }

        public void SetRightButtonsActive(Boolean active) {
        }

        /// <summary>
        /// Demo mode hides almost the whole HUD, including the chat. With no quest, the normal
        /// controls come back, although the resources, ship and path panels hidden by the demo
        /// branch are not re-enabled here. During a quest, the two arrow flags decide what is
        /// shown.
        /// </summary>
        public void UpdateTutorialVisibility(Quest q, Boolean needStartArrow, Boolean needBackArrow) {
            if (Share.IsDemo) {
                StartButtonTutorialArrow.SetActive(false);
                BackButtonTutorialArrow.SetActive(false);
                Dark.SetActive(false);
                User.gameObject.SetActive(false);
                HomeButton.SetActive(true);
                SailControls.SetActive(false);
                FindMe.SetActive(false);
                ResourcesController.gameObject.SetActive(false);
                ShipInfo.gameObject.SetActive(false);
                PathInfo.gameObject.SetActive(false);
                Share.PrimaryScenes.Chat.gameObject.SetActive(false);
            }
            else if (q == null) {
                StartButtonTutorialArrow.SetActive(false);
                BackButtonTutorialArrow.SetActive(false);
                Dark.SetActive(false);
                User.gameObject.SetActive(true);
                HomeButton.SetActive(true);
                SailControls.SetActive(true);
                FindMe.SetActive(true);
            } else {
                User.gameObject.SetActive(false);
                StartButtonTutorialArrow.SetActive(needStartArrow);
                BackButtonTutorialArrow.SetActive(needBackArrow);
                // The darkening overlay and the home button are shown only while the back arrow is
                // wanted.
                Dark.SetActive(needBackArrow);
                HomeButton.SetActive(needBackArrow);
                // Sail controls stay visible when the start arrow is needed, or while the ship is
                // sailing during a PVE quest.
                SailControls.SetActive(needStartArrow || (Share.User.Pve.Map.Path.Sailing && q.IsPve()));
                StopButton.SetActive(false);
                FindMe.SetActive(false);
            }
        }

        /// <summary>
        /// A call made while an arrow is pending is ignored rather than extending it. For example,
        /// a duration of 3 at 20 s shows the arrow until the first frame at or after 23 s.
        /// </summary>
        public void ShowStartButtonTutorialArrowWhile(Single duration) {
            if (_hideStartButtonTutorialArrow > 0) return;
            StartButtonTutorialArrow.SetActive(true);
            StartButtonShine.SetActive(true);
            _hideStartButtonTutorialArrow = Time.time + duration;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Expects Level to be 1 or more. Level L uses Bounds[L-1] and Bounds[L], and at or past
        /// the table's end both become the last entry, so the bar shows full. For example, with
        /// Bounds [0, 100, 250], level 2 and 160 experience, the fill is 60/150 = 0.4. The bar is
        /// animated when the layer is active and set directly otherwise.
        /// </summary>
        private void UpdateExperienceBar() {
            if (Share.User == null || Share.User.Experience == _currentExperience) return;
            _currentExperience = Share.User.Experience;
            var prev = Levels.Bounds[Math.Min(Share.User.Level, Levels.Bounds.Length) - 1];
            var next = Levels.Bounds[Math.Min(Share.User.Level + 1, Levels.Bounds.Length) - 1];
            if (Active) _experienceFiller.SetValues(_currentExperience - prev, next - prev);
            else ExperienceBar.fillAmount = next == prev ? 1 : 1.0f * (_currentExperience - prev) / (next - prev);
        }

        /// <summary>
        /// Returning true marks the Return key as handled; it acts only while the start button
        /// exists and is shown.
        /// </summary>
        private Boolean OnKey(KeyCode key) {
            if (StartButton != null && StartButton.activeSelf) {
                OnClickButtonStart();
                return true;
            }
            return false;
        }
        #endregion
    }
}
