/*
 * Drives the PVE sea-map scene: it builds the map UI, icon, path and fog layers, and each frame it
 * compares the user's PVE path state with cached values to decide when those layers must be
 * redrawn. It also steers the 3D camera and routes taps and finger drags to cell actions. Player
 * actions go to PveService as a pair of calls: the first passes false, and a second passing true
 * is made only after that first call replies Success. Camera moves are chained through flags that
 * CameraUpdate polls, so opening a campaign, returning from a battle and following the ship each
 * take several frames. The current tutorial stage decides which actions IsUnblocked permits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// Constructed with the scene name and a generated backing scene. Root, InputState, Active and
    /// the activation hooks overridden below come from SceneBase.
    /// </summary>
    public class PveScene : SceneBase
    {
        private const float CameraMaxDistanceScale = 0.6f; // multiplier for max camera _maxModelSize

        /// <summary>
        /// Campaign close-up: the camera sits 10 units back horizontally from the target, at height
        /// 6, with a 28 degree pitch. SpeedMul is the MoveTo speed used when the move is not fast.
        /// MoveCameraToIsland scales both distance and height by its multiplier.
        /// </summary>
        private const float CampaignCameraDist = 10f;
        private const float CampaignCameraY = 6f;
        private const float CampaignCameraRotateX = 28f;
        private const float CampaignCameraSpeedMul = 6f;

        /// <summary>
        /// Auto-follow tuning: the peak follow speed, the seconds without touch before following
        /// may start, and the radius the ship must already be within for following to begin.
        /// </summary>
        private const float AutomoveCameraSpeedMul = 8f;
        private const float AutomoveWaitAfterUserTouch = 3f;
        private const float AutomoveMinDictanceCameraToShip = 10f;

        /// <summary>
        /// Created lazily in CameraUpdate the first time a campaign is to be opened after the
        /// camera stops.
        /// </summary>
        private PveCampaignLayer _campaignLayer;
        private readonly PvePathView _pathView;
        private readonly PveFogWar _fogwar;
        private readonly PveObjectsAndIcons _objectsAndIcons;
        private readonly PveSceneLayer _pveSceneLayer;
        private readonly PveSelectLayer _pveSelectLayer;
        /// <summary>
        /// The popup layers below are created on first use by the Show* methods and then reused.
        /// </summary>
        private PveMonsterInfoLayer _monsterInfoLayer;
        private PveTreasureInfoLayer _treasureInfoLayer;
        private readonly GameObject _iconsLayer;
        private PveWorkInfoLayer _workInfoLayer;
        private readonly PveRouteInfoLayer _routeInfoLayer;
        /// <summary>
        /// Created on first use in ShowTutorialPath.
        /// </summary>
        private PveTutorialFingerLayer _tutorialFingerLayer;

        /// <summary>
        /// Camera pose saved before a campaign fly-in or on deactivation. CameraUpdate or
        /// OnActivated restores it and then clears it.
        /// </summary>
        private CameraSaveState _saveCameraState;
        /// <summary>
        /// Cached path snapshot that Update compares against. A list count can never be -1, so
        /// setting this to -1 forces the next full redraw.
        /// </summary>
        private int _lastPointsCount = -1;
        private int _lastReturnCount;
        private PveStatus _lastState;
        private Vector _lastShipPosition;
        /// <summary>
        /// Holds the hash code of path.Seen, not the set itself; a different hash triggers a
        /// redraw.
        /// </summary>
        private int _lastSeen;
        private int _lastEvents;
        /// <summary>
        /// Campaign waiting to open once the camera stops. While it is non-null, new campaign taps
        /// are refused and OpenCampaign reports true.
        /// </summary>
        private Campaign _openCampaignAfterCameraStop;
        /// <summary>
        /// Set by every scripted camera move. While it is true, CameraUpdate suppresses auto-follow
        /// and CreateInputState refuses touches until the camera stops.
        /// </summary>
        private bool _waitCameraMoving;
        private bool _returnCameraToSavedState;
        /// <summary>
        /// Auto-follow is active, and the time it started; that start time drives the speed ramp in
        /// CameraUpdate.
        /// </summary>
        private bool _automoveCameraToShip;
        private float _automoveCameraStartTime;
        /// <summary>
        /// These track when the user last released the camera, so auto-follow waits
        /// AutomoveWaitAfterUserTouch seconds after that moment.
        /// </summary>
        private bool _lastHaveInputState;
        private float _lastMovingStopTime;

        /// <summary>
        /// Next time the fog must be refreshed, as returned by PveFogWar.Update.
        /// </summary>
        private DateTime _nextExploredTime;
        /// <summary>
        /// Path end position that the last fog refresh was computed for.
        /// </summary>
        private Vector _lastEndPosition;

        /// <summary>
        /// Cell whose reveal was requested. Update plays the reveal effect once the map reports the
        /// cell revealed, then clears this.
        /// </summary>
        private Vector? _lastRevealedPos;

        /// <summary>
        /// Becomes true on the first frame with tutorial stage 0. From the next such frame on,
        /// UpdateTutorialStuff runs only the non-tutorial logic.
        /// </summary>
        private bool _lastTimeWasNoTutorial;
        /// <summary>
        /// Action the tutorial currently allows, where Any means unrestricted. For position-bound
        /// actions, the next field holds the one cell the action is allowed on.
        /// </summary>
        private UnblockedAction _tutorialUnblocked;
        private Vector _tutorialUnblockedPos;

        /// <summary>
        /// Set when leaving for a PVP battle, so the select layer reopens when the scene is
        /// activated again.
        /// </summary>
        private bool _activateSelectOnActivation;
        /// <summary>
        /// True between calling _campaignLayer.Set and the layer reporting ReadyForActivation.
        /// </summary>
        private bool _waitForCampaignLayerReady;
        /// <summary>
        /// Set by the sprite load callback in PreloadScene. It is checked together with
        /// _objectsAndIcons.AllLoaded before the UI is unfrozen.
        /// </summary>
        private bool _preloadedSprites;

        /// <summary>
        /// The Do* methods passed to the scene layer and the icons are the handlers they call back
        /// into for buttons and taps. _objectsAndIcons is built first because both the path view
        /// and the fog take it or its warning callback.
        /// </summary>
        public PveScene() : base("Pve", BackingSceneMode.Generate)
        {
            _pveSceneLayer = InstantiateLayer<PveSceneLayer>(Share.UiLayerManager);
            _pveSceneLayer.Init(OnGoHomeButton, OnStartButton, OnStopButton, OnImmediateButton, OnQuestInfo, OnNextDemoIsland, CameraMoving);

            Transform world = Root.transform;

            _iconsLayer = Share.UiLayerManager.CreateEmptyLayer("PveIcons", LayerUiMode.Background);
            RegisterLayer(_iconsLayer);

            var pveEffectGo = CreateSubGameObject("Effects", null);
            Share.Pools.PvePool = new PoolManager(pveEffectGo.transform);

            _objectsAndIcons = new PveObjectsAndIcons(world, _iconsLayer.transform,
                DoCellClick, DoReveal, DoStartCampaign,
                DoStartWork, DoStartNpc, DoQuestPoint,
                DoUnloadHold, OnCollectResourcesFromPve,
                DoMonsterClick, DoTreasureClick);
            _pathView = new PvePathView(world, _objectsAndIcons.DoShowWarning, CanEditPath);
            _fogwar = new PveFogWar(world, _objectsAndIcons,
                Share.PrefabLinks.PveLinks.PveCloudsOpaqueMaterial, Share.PrefabLinks.PveLinks.PveCloudsTransparentMaterial,
                Share.PrefabLinks.PveLinks.PveCloudHillsMaterial, Share.PrefabLinks.PveLinks.PveCloudHillPlanesMaterial,
                Share.PrefabLinks.PveLinks.ExploringCell);

            // In demo builds the whole map is revealed through the debug client while cell (0,0)
            // is still hidden.
            if (Share.IsDemo && !Map.Revealed(0, 0))
            {
                Share.Client.Debug.RevealMap();
            }
        }

        public bool SkipChoiseBattle { get; set; }

        public PveSceneLayer Layer { get { return _pveSceneLayer; } }

        /// <summary>
        /// False when no select layer exists.
        /// </summary>
        public bool ActiveSelectLayer { get { return _pveSelectLayer != null && _pveSelectLayer.Active; } }

        public PveMap Map { get { return Share.User.Pve.Map; } }

        public PveConfig Config { get { return Share.User.Config.Pve; } }

        public CampaignConfig CampaignConfig { get { return Share.User.Config.Campaign; } }

        public PveService Service { get { return Share.Client.Pve; } }

        /// <summary>
        /// True from a campaign tap until the camera has returned, covering the fly-in, the open
        /// layer and the pending return.
        /// </summary>
        public bool OpenCampaign { get { return _openCampaignAfterCameraStop != null || _returnCameraToSavedState || InCampaignLayer; } }

        public bool InCampaignLayer { get { return _campaignLayer != null && _campaignLayer.Active; } }

        public PveFightResultLayer FightResultLayer { get; private set; }

        /// <summary>
        /// Returns null when no ship building is constructed; otherwise it returns the building's
        /// level description cast to ShipLevel.
        /// </summary>
        public static ShipLevel GetMyShipConfig()
        {
            ShipBuilding myShip = Share.City.Buildings.ConstructedBuilding<ShipBuilding>(1);
            return myShip == null ? null : (ShipLevel) myShip.LevelDescription;
        }

        public static ShipBuilding GetMyShipBuilding()
        {
            return Share.City.Buildings.ConstructedBuilding<ShipBuilding>(1);
        }

        /// <summary>
        /// True when every level of the named campaign has at least 3 stars. It is also true when
        /// the name is not found or the campaign has no levels. OnActivated uses it to detect a
        /// campaign that became complete during a battle.
        /// </summary>
        public static bool IsPveCampaignDone(string campaignName)
        {
            var campaign = DescriptionsUtils.DescriptionByName<Campaign>(Share.User.Config.Campaign, campaignName, false);
            if (campaign != null)
            {
                foreach (var level in campaign.Levels)
                {
                    var pveLevelUser = Share.User.Pve.LevelStatus(level);
                    if (pveLevelUser.Stars < 3)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Freezes the UI and polls OnUpdatePreloadScene on every engine update until the sprites
        /// and map objects have loaded. The handler is removed before it is added, so repeated
        /// calls never subscribe it twice. The loading timeout is 0.2 s when the choice screen is
        /// skipped and 1.2 s otherwise.
        /// </summary>
        public void PreloadScene()
        {
            Share.UiEngine.Freezer.Freeze(5);
            Share.UiEngine.Freezer.SetLoadingTimeout(SkipChoiseBattle ? 0.2f : 1.2f);

            _preloadedSprites = false;
            Share.UiEngine.OnUpdate -= OnUpdatePreloadScene;
            Share.UiEngine.OnUpdate += OnUpdatePreloadScene;

            // Clearing the static name drops any return-from-campaign camera work left over from
            // an earlier visit.
            _lastAttackCampaignName = null;
            _objectsAndIcons.Redraw();
            if (_pveSelectLayer != null)
            {
                // The callback only sets the flag; OnUpdatePreloadScene picks it up on a later
                // update.
                Share.ImageManager.LoadPvpSprite(_pveSelectLayer.Image, () => _preloadedSprites = true);
                _pveSelectLayer.Active = !SkipChoiseBattle;
                if (!SkipChoiseBattle)
                {
                    _pveSelectLayer.StartWaitAnimation();
                }
            }
            else
            {
                // Without a select layer there is no sprite to wait for.
                _preloadedSprites = true;
            }
        }

        /// <summary>
        /// Per-frame driver. A full redraw of icons, path and buttons happens only when the cached
        /// snapshot differs from the path; the per-frame icon and ship updates run regardless.
        /// Camera logic is skipped while the select layer covers the map.
        /// </summary>
        public override void Update()
        {
            base.Update();
            Share.Graphics.Fps.Frame(2);

            UpdateTutorialStuff();

            if (_pveSceneLayer.Active)
            {
                _pveSceneLayer.UpdateImmediateCost();
            }

            var path = Map.Path;
            int pointsCount = path.Points.Count;
            int returnCount = path.Return.Count;
            // For example, a ship step changes path.Position, so the next frame redraws even when
            // the point and event counts are unchanged.
            bool doFullRedraw = _lastState != path.Status || _lastPointsCount != pointsCount ||
                                _lastReturnCount != returnCount || _lastShipPosition != path.Position ||
                                _lastEvents != path.Events.Count ||
                                _lastSeen != path.Seen.GetHashCode();
            if (doFullRedraw)
            {
                _lastState = path.Status;
                _lastPointsCount = pointsCount;
                _lastReturnCount = returnCount;
                _lastShipPosition = path.Position;
                _lastEvents = path.Events.Count;
                _lastSeen = path.Seen.GetHashCode();

                _objectsAndIcons.Redraw();
                // The reveal effect waits for a full redraw in which the map already reports the
                // cell revealed. DoQuestPoint receives zero screen coordinates here, so it never
                // opens route info from this path.
                if (_lastRevealedPos.HasValue && Map.Revealed(_lastRevealedPos.Value))
                {
                    _objectsAndIcons.PlayRevealedEffect(_lastRevealedPos.Value);
                    DoQuestPoint(_lastRevealedPos.Value, Vector3.zero);
                    _lastRevealedPos = null;
                }
                _pathView.Redraw();
                UpdateButtons();
                CheckNonTutorialStuff();
            }
            _objectsAndIcons.Update();

            // The drawn path is hidden while the select layer is up, but the ship marker keeps
            // tracking the icons' ship position.
            _pathView.SetVisible(!ActiveSelectLayer);
            _pathView.UpdateShipPosition(_objectsAndIcons.ShipPosition, _objectsAndIcons.MoveToBase);

            // The fog returns the next time it needs refreshing. It is recomputed on a full
            // redraw, once that time passes, or when the drawn path end moves.
            if (doFullRedraw || _nextExploredTime < DateTime.UtcNow || _lastEndPosition != _pathView.LastPosition)
            {
                _lastEndPosition = _pathView.LastPosition;
                _nextExploredTime = _fogwar.Update(Map, _lastEndPosition);
            }

            if (!ActiveSelectLayer)
            {
                CameraUpdate();
            }
        }

        /// <summary>
        /// Hides the select layer only if it is currently shown.
        /// </summary>
        public void ForceDisableSelectLayer()
        {
            if (ActiveSelectLayer)
            {
                _pveSelectLayer.Active = false;
            }
        }

        /// <summary>
        /// Runs on every UI update until both loads finish. It then unsubscribes itself, releases
        /// the freeze taken in PreloadScene and, with an active session, pushes this scene.
        /// _doUpdateOnActivate makes OnActivated run Update once so the map is drawn at once.
        /// </summary>
        private void OnUpdatePreloadScene()
        {
            if (_preloadedSprites && _objectsAndIcons.AllLoaded)
            {
                Share.UiEngine.OnUpdate -= OnUpdatePreloadScene;

                Share.UiEngine.Freezer.Unfreeze(5);

                if (_pveSelectLayer != null)
                {
                    _pveSelectLayer.StopWaitAnimation();
                }
                if (Share.Client != null && Share.Client.SessionActive)
                {
                    _doUpdateOnActivate = true;
                    ShareUtils.Push(this);
                }
            }
        }


        /// <summary>
        /// Camera state machine. The saved-pose return is handled first; after it, exactly one of
        /// these runs: a pending campaign opening, waiting for a scripted move to end, an active
        /// ship follow, or deciding whether to start following. Nothing moves while the icons wait
        /// on an animation, but the touch-release time is recorded before that check.
        /// </summary>
        private void CameraUpdate()
        {
            // Determine is the user attached to the camera?
            var haveInputState = InputState != null;
            // Edge detection: the time the user let go is stored so that auto-follow can wait
            // after it.
            if (_lastHaveInputState != haveInputState)
            {
                _lastHaveInputState = haveInputState;
                if (!haveInputState)
                {
                    _lastMovingStopTime = Time.time;
                }
            }

            // Не меняем положение камеры, пока отрабатывает анимация
            if (_objectsAndIcons.WaitAnimation)
                return;

            // Flies the camera back to the pose saved before a campaign fly-in, at campaign speed.
            // The saved pose is consumed, and _waitCameraMoving blocks touches until the camera
            // arrives.
            if (_returnCameraToSavedState)
            {
                _returnCameraToSavedState = false;
                if (_saveCameraState != null)
                {
                    Share.Graphics.Camera3D.MoveTo(_saveCameraState.Position, _saveCameraState.Rotation, CampaignCameraSpeedMul);
                    _saveCameraState = null;

                    _waitCameraMoving = true;
                }
            }

            // Opening a campaign spans several frames: the layer is created if needed, Set is
            // called once, and the code waits for ReadyForActivation before showing the layer and
            // clearing the pending campaign.
            if (_openCampaignAfterCameraStop != null)
            {
                if (!Share.Graphics.Camera3D.Moving)
                {
                    if (_campaignLayer == null)
                    {
                        _campaignLayer = InstantiateLayer<PveCampaignLayer>(Share.UiLayerManager);
                    }

                    if (_waitForCampaignLayerReady)
                    {
                        if (_campaignLayer.ReadyForActivation)
                        {
                            SetVisibleCampaignLayer(true);
                            _openCampaignAfterCameraStop = null;
                            _waitForCampaignLayerReady = false;
                        }
                    }
                    else
                    {
                        _campaignLayer.Set(_openCampaignAfterCameraStop, OnPrepareStartCampaignBattle, OnCloseCampaign);
                        _waitForCampaignLayerReady = true;
                    }
                }
            }
            else if (_waitCameraMoving)
            {
                _automoveCameraToShip = false;
                if (!Share.Graphics.Camera3D.Moving)
                {
                    _waitCameraMoving = false;
                }
            }
            else if (_automoveCameraToShip && !InCampaignLayer)
            {
                // user performs other stuff - drop moving
                if (Share.Graphics.Camera3D.Moving || !Share.PveAnimator.InAnimation)
                {
                    _automoveCameraToShip = false;
                }
                else
                {
                    // Speed ramps quadratically over 0.8 s. At 0.4 s the ratio is 0.5, giving
                    // 8*0.25 = 2 units/s; from 0.8 s on it is 8 units/s. Each frame's step is
                    // clamped to the remaining offset, so the view centre never passes the ship.
                    var ratio = Mathf.Clamp01((Time.time - _automoveCameraStartTime)/0.8f);
                    var speedup = AutomoveCameraSpeedMul*ratio*ratio;
                    var moveDelta = speedup*Time.deltaTime;
                    var dist = Vector3.ClampMagnitude(DistanceCameraToShip, moveDelta);
                    // Only the horizontal x and z components of the offset are applied.
                    Share.Graphics.Camera3D.UserMoveCamera(dist.x, dist.z, 0,0,0, false);
                }
            }
            else if (!haveInputState && (Time.time - _lastMovingStopTime > AutomoveWaitAfterUserTouch) &&
                     Share.PveAnimator.InAnimation && !Share.PveAnimator.AtLastPoint())
            {
                var distCameraToShip = DistanceCameraToShip;
                if (distCameraToShip.sqrMagnitude < AutomoveMinDictanceCameraToShip*AutomoveMinDictanceCameraToShip)
                {
                    _automoveCameraToShip = true;
                    _automoveCameraStartTime = Time.time;
                }
            }

        }

        /// <summary>
        /// Passed to the scene layer at construction, so the layer can ask whether a scripted
        /// camera move is in progress.
        /// </summary>
        private bool CameraMoving()
        {
            return _waitCameraMoving;
        }

        /// <summary>
        /// Horizontal offset from the ground point under the viewport centre to the ship. y is
        /// zeroed, so only movement across the ground is produced.
        /// </summary>
        private Vector3 DistanceCameraToShip
        {
            get
            {
                var centerPosition = CameraUtils.ProjectViewportToPlane(Share.Graphics.Camera3D.CameraRaw, 0.5f, 0.5f);
                var distCameraToShip = _objectsAndIcons.ShipPosition - centerPosition;
                distCameraToShip.y = 0;
                return distCameraToShip;
            }
        }

        /// <summary>Тест, заблокировано ли указанное действие пользователя согласно правилам обучения</summary>
        /// <param name="action">Тип действия</param>
        /// <returns>true - действие разрешено</returns>
        private bool IsUnblocked(UnblockedAction action)
        {
            return _tutorialUnblocked == UnblockedAction.Any || _tutorialUnblocked == action;
        }
        /// <summary>Тест, заблокировано ли указанное действие пользователя согласно правилам обучения</summary>
        /// <param name="action">Тип действия</param>
        /// <param name="atPos">Позиция, куда направлено действие</param>
        /// <returns>true - действие разрешено</returns>
        private bool IsUnblocked(UnblockedAction action, Vector atPos)
        {
            return _tutorialUnblocked == UnblockedAction.Any || (_tutorialUnblocked == action && _tutorialUnblockedPos == atPos);
        }

        /// <summary>
        /// Also handed to PvePathView as its edit predicate in the constructor.
        /// </summary>
        private bool CanEditPath()
        {
            return IsUnblocked(UnblockedAction.MakePath);
        }

        /// <summary>
        /// True when no quest dialog, ship animation, unprocessed event, select layer or fight
        /// result popup is on screen. Tutorial hints and the quest camera moves wait for this to
        /// hold.
        /// </summary>
        private bool NothingShowing
        {
            get
            {
                return !QuestsUtils.InDialog() && !Share.PveAnimator.InAnimation && !Share.PveAnimator.HasNewEvents()
                       && !ActiveSelectLayer && (FightResultLayer == null || !FightResultLayer.Active);
            }
        }

        /// <summary>
        /// Decides each frame which single action the tutorial allows and which hints show. In a
        /// tutorial stage, a non-PVE quest sends the player home. A PVE quest instead points at a
        /// cell near the ship, blocks every action while exploring, or guides path drawing toward
        /// the quest. At stage 0 the first frame still runs this body once, which resets the unlock
        /// to Any and hides the tutorial path.
        /// </summary>
        private void UpdateTutorialStuff()
        {
            // Compared at the end: if edit permission changed, the path view is redrawn to reflect
            // it.
            var oldCanEditPath = CanEditPath();

            var stage = QuestsUtils.TutorialQuest();
            if (stage == 0)
            {
                if (_lastTimeWasNoTutorial)
                {
                    UpdateNonTutorialStuff();
                    return;
                }
                _lastTimeWasNoTutorial = true;
            }

            // Reset on every pass. It stays Any while something else is showing, so the tutorial
            // does not block input under dialogs or animations.
            _tutorialUnblocked = UnblockedAction.Any;
            var quest = Share.ConfigCity.Quest[stage];
            bool showFinger = false;
            bool showHomeFinger = false;
            bool hidePath = true;
            bool nothingShown = NothingShowing;
            if (stage != 0)
            {
                if (nothingShown)
                {
                    if (!quest.IsPve())
                    {
                        showHomeFinger = true;
                        _tutorialUnblocked = UnblockedAction.Home;
                    }
                    else
                    {
                        Vector? attentionCell;
                        if ((attentionCell = _objectsAndIcons.ShowTutorialCellNearShip(!InCampaignLayer)) != null)
                        {
                            _tutorialUnblockedPos = attentionCell.Value;
                            // An already revealed cell unlocks RevealTutorial and a hidden one
                            // unlocks Reveal; DoReveal accepts only Reveal, and only at this exact
                            // cell.
                            _tutorialUnblocked = Map.Revealed(_tutorialUnblockedPos) ? UnblockedAction.RevealTutorial : UnblockedAction.Reveal;
                        }
                        else if (Map.Path.Status == PveStatus.Explore)
                        {
                            _tutorialUnblocked = UnblockedAction.None;
                        }
                        else
                        {
                            var pathTo = QuestsUtils.PathTo(quest);
                            if (pathTo != null && !ActiveSelectLayer)
                            {
                                if (!Share.User.Pve.Map.Path.Sailing)
                                {
                                    _tutorialUnblocked = UnblockedAction.MakePath;
                                    // The finger goes to the start button once the drawn path
                                    // matches the tutorial path; until then the suggested path is
                                    // shown.
                                    if (IsTutorialCorrectPath())
                                    {
                                        showFinger = true;
                                    }
                                    else
                                    {
                                        hidePath = false;
                                        ShowTutorialPath(pathTo.Value, true);
                                    }
                                }
                                else
                                {
                                    _tutorialUnblocked = UnblockedAction.None;
                                }
                            }
                        }
                    }
                }
            }

            // On the sail-home quest the finger is also shown while sailing, provided nothing else
            // is on screen.
            if (Share.User.Pve.Map.Path.Sailing)
            {
                if (stage == QuestsUtils.SailHomeQuest)
                {
                    if (nothingShown)
                    {
                        showFinger = true;
                    }
                }
            }

            // hidePath stays true unless the path hint was shown on this pass.
            if (hidePath)
            {
                HideTutorialPath();
            }

            _pveSceneLayer.UpdateTutorialVisibility(quest, showFinger, showHomeFinger);

            if (oldCanEditPath != CanEditPath())
            {
                _pathView.Redraw();
            }
        }

        /// <summary>
        /// Handles two camera aids after the tutorial, both deferred until NothingShowing: a quest
        /// requested through MoveToQuestOnActivate, and the path to the first quest set by
        /// CheckNonTutorialStuff. A quest cell that is neither revealed nor explored is replaced by
        /// the nearest revealed cell, which then gets a drawn path. Any other quest cell gets an
        /// arrow and a camera move.
        /// </summary>
        private void UpdateNonTutorialStuff()
        {
            // Поиск позиции первого квеста, если квест был только что активирован
            if (_drawPathToFirstQuest != null || _toQuestOnActivate > 0)
            {
                if (NothingShowing)
                {
                    if (_toQuestOnActivate > 0)
                    {
                        // Vector.Zero means the quest or its points were not found, so nothing
                        // moves; the request is cleared either way.
                        var pos = GetQuestPositionOnMap(_toQuestOnActivate);
                        Debug.Log("[Pve] Move camera to quest=" + _toQuestOnActivate + " pos=" + pos);
                        _toQuestOnActivate = 0;
                        if (pos != Vector.Zero)
                        {
                            if (!Map.Revealed(pos) && !Map.Explored(pos))
                            {
                                var nearRevealed = PveUtils.FindNearRevealed(pos, Share.PveAnimator.GetPosition(), Map);
                                if (nearRevealed != null)
                                {
                                    _drawPathToFirstQuest = nearRevealed;
                                }
                            }
                            else
                            {
                                _objectsAndIcons.ShowTutorialArrow(pos, true);
                            }
                            if (_drawPathToFirstQuest == null)
                                MoveCamera(pos, 3f);
                        }
                    }
                    // Not drawn while sailing; the pending target is kept and retried on later
                    // frames.
                    if (_drawPathToFirstQuest != null && !Map.Path.Sailing)
                    {
                        ShowTutorialPath(_drawPathToFirstQuest.Value, false);
                        MoveCameraForPath(_drawPathToFirstQuest.Value);
                        // Set once the path is drawn, so CheckNonTutorialStuff stops looking for
                        // the first quest.
                        _skipPathToFirstQuest = true;
                        _drawPathToFirstQuest = null;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the last campaign tapped survives across scene instances. OnActivated uses it
        /// to bring the camera back to that campaign after a battle.
        /// </summary>
        private static string _lastAttackCampaignName;
        private static UnityEngine.Vector3 _lastAttackCampaignWordPos;

        private static bool _skipPathToFirstQuest; // Пропускаем поиск пути к первому квесту
        private Vector? _drawPathToFirstQuest;

        private bool _lastAttackCampaignIsDone;
        /// <summary>
        /// One-shot requests: OnActivated consumes the first two, and UpdateNonTutorialStuff
        /// consumes the quest id.
        /// </summary>
        private bool _doUpdateOnActivate = false;
        private int _toQuestOnActivate = 0;
        private bool _playSoundOnActivate = false;

        /// <summary>
        /// Demo island the camera last flew to. Taps that hit no collider are forwarded to it, and
        /// centring on the ship clears it.
        /// </summary>
        private PveMapIsland _lastDemoIsland = null;

        /// <summary>
        /// Runs on full redraws. Once more than 8 cells are revealed, or the first post-tutorial
        /// quest is complete, it stops checking for good. With exactly 8 revealed, that quest taken
        /// and the ship at home, it targets the cell one column left of the quest's first point;
        /// for example, point (12, 5) gives (11, 5). UpdateNonTutorialStuff then draws the path.
        /// </summary>
        private void CheckNonTutorialStuff()
        {
            if (!_skipPathToFirstQuest)
            {
                var revealed = Share.User.Statistics[StatisticId.PveRevealed];
                if (revealed > 8 || Share.Quests.IsComplete(QuestsUtils.FirstQuestAfterTutorial))
                {
                    _skipPathToFirstQuest = true;
                }
                else
                {
                    // Cleared on every check, so the target survives only while all of the
                    // conditions hold.
                    _drawPathToFirstQuest = null;
                    if (revealed == 8 && Share.Quests.IsTaken(QuestsUtils.FirstQuestAfterTutorial) && Map.Path.AtHome)
                    {
                        var quest25Config = Share.ConfigCity.Quest[QuestsUtils.FirstQuestAfterTutorial];
                        if (quest25Config != null && quest25Config.Points != null && quest25Config.Points.Length > 0)
                        {
                            var quest25Point = quest25Config.Points[0];
                            _drawPathToFirstQuest = new Vector(quest25Point.X - 1, quest25Point.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the popup finger layer once. The path is re-shown only when the layer is hidden
        /// or aims at another cell, so calling this every frame does not restart it.
        /// </summary>
        private void ShowTutorialPath(Vector pathTo, bool strong)
        {
            if (_tutorialFingerLayer == null)
            {
                _tutorialFingerLayer = InstantiateLayer<PveTutorialFingerLayer>(Share.UiLayerManager, LayerUiMode.Popup);
                _tutorialFingerLayer.PathView = _pathView;
            }
            if (!_tutorialFingerLayer.Active || _tutorialFingerLayer.PathTo != pathTo)
            {
                _tutorialFingerLayer.ShowPath(pathTo, strong);
            }
        }

        private void HideTutorialPath()
        {
            if (_tutorialFingerLayer != null)
            {
                _tutorialFingerLayer.Active = false;
            }
        }

        /// <summary>
        /// False before the finger layer exists.
        /// </summary>
        private bool IsTutorialCorrectPath()
        {
            return _tutorialFingerLayer != null && _tutorialFingerLayer.IsCorrectPath();
        }

        /// <summary>
        /// The next Update sees a count that can never match and redraws everything.
        /// </summary>
        private void NeedFullUpdate()
        {
            // hack for force redraw
            _lastPointsCount = -1;
        }

        protected override void Init()
        {
            // Sets the camera start height and the arrow-key camera controls before the camera
            // reset.
            CameraMover.CameraHeightStart = 22;
            Share.Graphics.ResetCamera();

            HotkeysUtils.AddArrowsCameraMove(this);
        }

        /// <summary>
        /// Derives button states from the path. The ship button shows while sailing outside the
        /// tutorial, and the path buttons show when idle or when a new path is drawn. Back is
        /// offered only without a path, and home only at home while no animation runs.
        /// </summary>
        private void UpdateButtons()
        {
            var path = Map.Path;
            // Кнопки не обновляем во время очень короткого (<0.1с) шага
            if (path.StepTimeLeft.TotalMilliseconds > 0 && path.StepTimeLeft.TotalMilliseconds < 100)
                return;
            var hasShip = path.Status == PveStatus.Sail && !QuestsUtils.InTutorial();
            var hasPath = path.Status == PveStatus.Idle || _pathView.HasNewPath;
            var canBack = !hasPath;
            var canHome = !Share.PveAnimator.InAnimation && path.AtHome && !QuestsUtils.InTutorial();
            _pveSceneLayer.UpdateInfo(hasPath, hasShip, canBack, canHome);
        }

        /// <summary>
        /// With SkipChoiseBattle the map opens directly and the start sound is deferred to
        /// OnActivated; otherwise the select layer is shown. The flag is consumed here, so it must
        /// be set again before each entry. CheckShipStatus runs on every entry.
        /// </summary>
        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            if (SkipChoiseBattle)
            {
                if (_pveSelectLayer != null) _pveSelectLayer.Active = false;
                _pveSceneLayer.Active = true;
                _playSoundOnActivate = true;
            }
            else
            {
                _pveSceneLayer.Active = false;
                if (_pveSelectLayer != null)
                {
                    _pveSelectLayer.Active = true;
                    _pveSelectLayer.StopWaitAnimation();
                    Share.ImageManager.LoadPvpSprite(_pveSelectLayer.Image);
                }
            }
            SkipChoiseBattle = false;

            // Outside the tutorial and demo, chat is closed and moved to the top of its siblings.
            if (!QuestsUtils.InTutorial() && !Share.IsDemo)
            {
                ChatLayer chat = Share.PrimaryScenes.Chat;
                if (chat.IsOn)
                {
                    chat.IsOn = false;
                }
                chat.transform.SetAsLastSibling();
            }
            HideTutorialPath();

            CheckShipStatus();
        }

        /// <summary>
        /// Clearing _activateSelectOnActivation makes a fresh entry follow OnEnterSceneStack's
        /// choice rather than the PVP return state.
        /// </summary>
        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            _activateSelectOnActivation = false;
            if (_pveSelectLayer != null)
            {
                _pveSelectLayer.Active = false;
                Share.ImageManager.UnloadSpriteFromTexture(_pveSelectLayer.Image);
            }
            Clear();
            Share.SoundManager.StopAllSounds();
        }

        /// <summary>
        /// Releases the icons, fog, path view and effect pool. Asset bundles are unloaded only on
        /// low-memory platforms.
        /// </summary>
        private void Clear()
        {
            _objectsAndIcons.Exit();
            _fogwar.Exit();
            _pathView.Exit();
            Share.Pools.PvePool.Clear();

            if (Platform.HasLowMemory)
            {
                UnloadBundles();
            }
        }

        private static void UnloadBundles()
        {
            var links = Share.PrefabLinks.PveLinks;
            if (links != null)
            {
                links.UnloadBundles();
            }
        }

        /// <summary>
        /// Map size taken from the configured column and row counts and converted through ViewPve
        /// and View. OnActivated and CenterCameraOnMyShip pass it to UpdateMaxSize.
        /// </summary>
        private FSize BaseSize()
        {
            FVector modelSize = View.View2Model(ViewPve.Model2View(Map.ConfigMap.Cols, Map.ConfigMap.Rows));
            return new FSize(modelSize.X, modelSize.Y);
        }

        /// <summary>
        /// Sets the sound set, camera pitch limit and background, then restores the camera.
        /// </summary>
        protected override void OnActivated()
        {
            Share.SoundManager.OnChangeSoundSet(Unity.Game.Audio.SoundSet.PveScene);
            base.OnActivated();
            CameraMover.CameraRotateXMin = 40;
            if (!QuestsUtils.InTutorial() && !ActiveSelectLayer)
            {
                Share.PrimaryScenes.Chat.Attach(this);
            }

            // Forces a full redraw on the next Update and makes UpdateTutorialStuff run its full
            // body once, even outside the tutorial.
            NeedFullUpdate();
            _lastTimeWasNoTutorial = false;

            if (_tutorialFingerLayer != null)
                _tutorialFingerLayer.Active = false;

            _iconsLayer.SetActive(!ActiveSelectLayer);

            if (_activateSelectOnActivation && _pveSelectLayer != null)
                _pveSelectLayer.Active = true;

            if (!ActiveSelectLayer)
                _pveSceneLayer.Active = true;

            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.PveMap);
            Share.Graphics.Camera3D.UpdateMaxSize(BaseSize(), CameraMaxDistanceScale);

            // Returning from a campaign. Without a pending return, the camera jumps back to the
            // campaign close-up. With one, the saved pose is restored instantly; then the destroy
            // animation plays if the campaign was not done before and is done now, and otherwise
            // the camera flies to the campaign and back. The name is cleared, so this runs once.
            if (_lastAttackCampaignName != null)
            {
                if (!_returnCameraToSavedState)
                {
                    MoveCameraToCampaign(_lastAttackCampaignWordPos, true);
                }
                else
                {
                    if (_saveCameraState != null)
                    {
                        Share.Graphics.Camera3D.MoveTo(_saveCameraState.Position, _saveCameraState.Rotation, float.MaxValue);
                    }
                    if (!_lastAttackCampaignIsDone && IsPveCampaignDone(_lastAttackCampaignName))
                    {
                        StartAnimateCompanyDestroy(_lastAttackCampaignName, _lastAttackCampaignWordPos);
                    }
                    else
                    {
                        CameraToCompanyAndReturn(_lastAttackCampaignWordPos);
                    }
                    _lastAttackCampaignName = null;
                }
            }
            else
            {
                // Normal activation: any pose saved on deactivation is restored instantly, then
                // the camera centres on the ship, placing it on the right of the screen if the
                // select layer is open.
                if (_saveCameraState != null)
                {
                    Share.Graphics.Camera3D.MoveTo(_saveCameraState.Position, _saveCameraState.Rotation, float.MaxValue);
                    _saveCameraState = null;
                }
                CenterCameraOnMyShip(ActiveSelectLayer, true);
            }
            Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.PveMapScenePreset);
            Share.SoundManager.PauseAllSounds(Name, false);

            if (_doUpdateOnActivate)
            {
                _doUpdateOnActivate = false;
                Update();
            }
            if (_playSoundOnActivate)
            {
                _playSoundOnActivate = false;
                AudioSounds.ExpeditionStart.Play();
            }
        }

        /// <summary>
        /// Stops any camera move at its target, then saves the pose unless one is already saved, so
        /// a pending campaign return keeps its own pose. Quest camera requests are dropped.
        /// </summary>
        protected override void OnDeactivated()
        {
            if (ActiveSelectLayer)
                _pveSelectLayer.Active = false;
            _toQuestOnActivate = 0;
            Share.Graphics.Camera3D.StopMoveAtEndPosition();
            if (_saveCameraState == null)
            {
                _saveCameraState = Share.Graphics.Camera3D.GetCameraState();
            }
            _automoveCameraToShip = false;
            CameraMover.CameraRotateXMin = 20;
            Share.Graphics.Fps.Pause(2);
            Share.SoundManager.PauseAllSounds(Name, true);
            base.OnDeactivated();
        }

        /// <summary>
        /// Returns null to ignore a touch while a scripted camera move is still running or an
        /// animation holds the map. touches must hold at least one entry. A mouse event with Finger
        /// above 0 gets a plain camera mover, and in debug builds A reveals the whole map and O
        /// reveals one cell. Otherwise a PveInputState routes the touch to path drawing, camera
        /// moving or a click.
        /// </summary>
        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            // Запрещаем трогать карту сразу после закрытия битвы в кампании
            if (_waitCameraMoving)
            {
                if (Share.Graphics.Camera3D.Moving)
                {
                    return null;
                }
                // Once the move has ended the flag is cleared here too, so the first touch after
                // it is accepted.
                _waitCameraMoving = false;
            }
            // Не принимать ввод, пока отрабатывает анимация
            if (_objectsAndIcons.WaitAnimation)
                return null;

            var touch = touches[0];
            // Any accepted touch cancels auto-follow.
            _automoveCameraToShip = false;

            if (touch.ItsMouse && touch.Finger > 0) // Скроллирование колесиком мышки
                return Share.Graphics.MakeCameraMover(null, QuestsUtils.InTutorial());

            if (Share.IsDebug && touch.Phase == TouchPhase.Began)
            {
                // Отладочный код, для открытия всей карты
                if (Input.GetKey(KeyCode.A))
                {
                    Debug.Log("[PVE] Debug open all cells");
                    Map.RevealAll();
                    NeedFullUpdate();
                    return null;
                }
                // Отладочный код, для открытия одной ячейки карты
                if (Input.GetKey(KeyCode.O))
                {
                    var modelPos = ScreenToModel(touch.Position);
                    if (Map.ConfigMap.InMap(modelPos) && !Map.Revealed(modelPos))
                    {
                        Debug.Log("[PVE] Debug open cell=" + modelPos);
                        Map.SetRevealed(modelPos, true);
                        NeedFullUpdate();
                        return null;
                    }
                }
            }
            return new PveInputState(this,
                CheckInputStartDraw, InputDraw,
                Share.Graphics.MakeCameraMover(OnInputClick, QuestsUtils.InTutorial()), OnInputClick);
        }

        /// <summary>
        /// Wheel scrolling is ignored while the select layer is open.
        /// </summary>
        public override void Scroll(float scroll)
        {
            if (ActiveSelectLayer)
                return;
            Share.Graphics.Scroll(scroll);
        }

        /// <summary>
        /// Handling order: click behaviours of nearby colliders run first, then the hit collider's
        /// own behaviour, then the path, then the icons. A collider that nothing handles logs a
        /// warning unless it had a behaviour or belonged to a menu layer. With no collider, the
        /// last demo island receives the tap and DoCellClick handles the cell under it.
        /// </summary>
        private void OnInputClick(Vector2 clickPos)
        {
            Collider collider = Share.Graphics.Camera3D.ScreenToCollider(clickPos);
            PlayPveClickBehaviours(clickPos, collider);

            // Обработать click по иконке, если это она
            if (collider != null)
            {
                var hasClickBehaviourOnCollider = RunClickBehaviourOnCollider(collider);
                if (_pathView.ApplyClick(collider)) // Обработать click по пути, если это он
                {
                    UpdateButtons();
                }
                else
                {
                    bool inMenuLayer;
                    if (_objectsAndIcons.ApplyClick(collider, out inMenuLayer))
                    {
                        // клик обработан иконкой
                    }
                    else
                    {
                        if (!hasClickBehaviourOnCollider && !inMenuLayer)
                        {
                            Debug.LogWarning("[PVE] Undefined click collider " + collider.gameObject.FullName(), collider.gameObject);
                        }
                        _objectsAndIcons.ClickToNothing();
                    }
                }
            }
            else
            {
                // Передаем клик последнему показанному демо-острову, если не удалось определить collider
                if (_lastDemoIsland != null)
                {
                    RunClickBehaviourOnIsland(_lastDemoIsland);
                }

                // Обработать click по коориднатами модели карты
                var posModel = ScreenToModel(clickPos);
                if (!DoCellClick(posModel))
                {
                    _objectsAndIcons.ClickToNothing();
                }
            }
        }

        /// <summary>
        /// Saves the current pose, jumps to the campaign, starts the destroy animation and queues
        /// the return. CameraUpdate holds the return until the icons stop waiting on the animation.
        /// </summary>
        private void StartAnimateCompanyDestroy(string companyName, Vector3 worldPos)
        {
            Debug.Log("[PVE] Show full destroyed factory at company=" + companyName);
            _saveCameraState = Share.Graphics.Camera3D.GetCameraState();
            MoveCameraToCampaign(worldPos, true);

            // Запускаем анимацию разрушения
            _objectsAndIcons.StartAnimateCompanyDestroy(companyName, worldPos);
            NeedFullUpdate();

            // по завершении анимации - вернуть камеру назад
            _returnCameraToSavedState = true;
        }

        /// <summary>
        /// Saves the pose just restored in OnActivated, jumps to the campaign, and lets the next
        /// CameraUpdate fly back at campaign speed.
        /// </summary>
        private void CameraToCompanyAndReturn(Vector3 worldPos)
        {
            _saveCameraState = Share.Graphics.Camera3D.GetCameraState();
            MoveCameraToCampaign(worldPos, true);
            // по завершении анимации - вернуть камеру назад
            _returnCameraToSavedState = true;
        }

        /// <summary>
        /// Runs click behaviours on every collider within the camera's click radius except the one
        /// already hit, so that one's behaviour does not run twice. Nothing runs when the camera
        /// yields no click area.
        /// </summary>
        private void PlayPveClickBehaviours(Vector2 screenPos, Collider clickCollider)
        {
            Vector3 worldPos;
            float worldRadius;
            if (Share.Graphics.Camera3D.GetClickArea(screenPos, out worldPos, out worldRadius))
            {
                var colliders = Physics.OverlapSphere(worldPos, worldRadius);
                foreach (var collider in colliders)
                {
                    if (collider != clickCollider)
                    {
                        RunClickBehaviourOnCollider(collider);
                    }
                }
            }
        }

        /// <returns>True если нашли collider, имеющий свой Behaviour</returns>
        private bool RunClickBehaviourOnCollider(Collider collider)
        {
            IPveClickBehaviour behaviour = collider.GetComponent<IPveClickBehaviour>();
            if (behaviour == null)
                return false;
            behaviour.Run(collider);
            return true;
        }
        /// <summary>Вызвать всех компоненты IPveClickBehaviour у детей указанного объекта карты (возможно, включая сам данный объект)</summary>
        /// <returns>True если есть дети с компонентом IPveClickBehaviour</returns>
        private bool RunClickBehaviourOnIsland(PveMapIsland island)
        {
            var hasAny = false;
            if (island != null)
            {
                foreach (var behaviour in island.GetComponentsInChildren<IPveClickBehaviour>())
                {
                    behaviour.Run(((Component) behaviour).GetComponent<Collider>());
                    hasAny = true;
                }
            }
            return hasAny;
        }

        /// <summary>
        /// Drawing starts only in the animator's edit mode with tutorial permission, on a revealed
        /// cell that is not an island, and where the path view accepts the starting point.
        /// </summary>
        private bool CheckInputStartDraw(Touch touch)
        {
            if (!Share.PveAnimator.EditMode || !CanEditPath())
                return false;
            // не пускать на необнаруженные клетки и острова!
            // Проверка соответствия известного фрагмента маршрута
            var pos = ScreenToModel(touch.Position);
            return Map.Revealed(pos) && !Map[pos].Isle && _pathView.IsCorrectStartDrawPoint(pos, touch.Position);
        }
        /// <summary>
        /// Построение маршрута маркером (пальцем) Корабля в процессе рисования
        /// </summary>
        private void InputDraw(Touch touch)
        {
            var pos = ScreenToModel(touch.Position);
            if (CanEditPath() && _pathView.AddPoint(pos))
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// fast means an instant move; otherwise the speed is 1.
        /// </summary>
        public void CenterCameraOnMyShip(bool atRightScreen, bool fast)
        {
            CenterCameraOnMyShip(atRightScreen, fast ? float.MaxValue : 1);
        }
        /// <summary>
        /// With atRightScreen the camera is reset and the ship is placed at 75% of the viewport
        /// width instead of the centre. No move is issued when the ship is within 0.1 units of the
        /// target point, since the check compares squared length with 0.01.
        /// </summary>
        public void CenterCameraOnMyShip(bool atRightScreen, float speed)
        {
            Vector3 center3D;
            CameraController camera = Share.Graphics.Camera3D;
            if (atRightScreen)
            {
                Share.Graphics.ResetCamera();
                camera.UpdateMaxSize(BaseSize(), 1);
                center3D = CameraUtils.ProjectViewportToPlane(camera.CameraRaw, new Vector2(0.75f, 0.5f));
            }
            else
            {
                center3D = CameraUtils.ProjectCenterToPlane(camera.CameraRaw);
            }
            var target3D = ViewPve.CellCenter2View(Share.PveAnimator.GetPosition());
            if ((center3D - target3D).sqrMagnitude > 0.01f)
            {
                camera.MoveDelta(target3D - center3D, speed);
                _waitCameraMoving = true;
            }

            _lastDemoIsland = null;
        }

        /// <summary>
        /// Converts the cell to its world centre and delegates.
        /// </summary>
        public void MoveCamera(Vector pos, float speedMul = 1)
        {
            MoveCamera(ViewPve.CellCenter2View(pos), speedMul);
        }
        /// <summary>
        /// While a move is running, the new target is taken relative to where that move would end.
        /// The camera is snapped to that end to measure the offset, jumped back to its current
        /// pose, then sent to end plus offset. Example: a move ending 5 units east, with a target 2
        /// units north of that end, becomes one move to the combined point.
        /// </summary>
        public void MoveCamera(Vector3 pos, float speedMul = 1)
        {
            var camera = Share.Graphics.Camera3D;
            if (camera.Moving)
            {
                var position = camera.GetCameraState();
                camera.StopMoveAtEndPosition();
                var newPosition = camera.GetCameraState();
                var posDelta = pos - CameraUtils.ProjectCenterToPlane(camera.CameraRaw);
                // сразу перепрыгиваем в текущее положение камеры, а дальше двигаем в заданном направлении
                camera.MoveTo(position.Position, position.Rotation, float.MaxValue);
                camera.MoveTo(newPosition.Position + posDelta, newPosition.Rotation, speedMul);
            }
            else
            {
                camera.MoveDelta(pos - CameraUtils.ProjectCenterToPlane(camera.CameraRaw), speedMul);
            }
            _waitCameraMoving = true;
        }
        /// <summary>
        /// Centres the camera halfway along the line from the ship to the target, capped at 16
        /// units. A target 20 units away is shortened to 16, so the camera aims 8 units from the
        /// ship.
        /// </summary>
        private void MoveCameraForPath(Vector endPos)
        {
            var start = ViewPve.CellCenter2View(Share.PveAnimator.GetPosition());
            var end = ViewPve.CellCenter2View(endPos);
            var dist = end - start;
            if (dist.magnitude > 16)
            {
                dist = dist.normalized*16;
            }
            // Перемещаем камеру так, чтобы обе точки пути были равноудалены от центра
            MoveCamera((start + dist*0.5f), 3);
        }

        private void StartBuildShip()
        {
            Close();
            Share.PrimaryScenes.ShopScene.ShowArmyCategory();
        }

        /// <summary>
        /// Ignored while inactive; otherwise it remembers to reopen the select layer when the scene
        /// activates again.
        /// </summary>
        private void OnStartPvp()
        {
            if (!Active) return;
            _activateSelectOnActivation = true;
            StartPvp.StartPvpBattle();
        }

        /// <summary>
        /// Without a constructed ship an error offers the shop; otherwise the select layer gives
        /// way to the map, chat is attached outside the tutorial, and the camera glides to the
        /// ship.
        /// </summary>
        private void OnChoisePve()
        {
            if (!Active) return;
            _activateSelectOnActivation = false;
            if (GetMyShipConfig() == null)
            {
                MessageBoxLayer.ShowError(LangUtils.Lang("Pve.NeedShip"),
                    StartBuildShip, LangUtils.Lang("Pve.NeedShip.Action"));
            }
            else
            {
                if (!QuestsUtils.InTutorial())
                {
                    Share.PrimaryScenes.Chat.Attach(this);
                }
                if (ActiveSelectLayer)
                    _pveSelectLayer.Active = false;
                _pveSceneLayer.Active = true;
                _iconsLayer.SetActive(true);
                AudioSounds.ExpeditionStart.Play();
                CenterCameraOnMyShip(false, false);
            }
        }

        /// <summary>
        /// At headquarters level 2 outside demo, the first press can show the start-button hint
        /// instead of leaving. This needs a ship that can sail or has no units, a drawn but
        /// unstarted path, and the hint not yet stored locally. Storing the flag makes this happen
        /// once; any other press leaves for the home scene.
        /// </summary>
        private void OnGoHomeButton()
        {
            if (!Active) return;

            var hasArmy = Share.User.Pve.Map.Ship.CanSail;
            // Для второго уровня ХС показываем подсказку нажатия кнопки старта
            if (Share.User.HqLevel == 2 && !Share.IsDemo)
            {
                if (hasArmy == PveReply.Success || hasArmy == PveReply.NoUnits)
                {
                    if (!Share.User.Pve.Map.Path.Sailing && _pathView.HasNewPath &&
                        !UserLocalData.Has(PrefKeys.PvpStartPressed))
                    {
                        UserLocalData.Set(PrefKeys.PvpStartPressed);
                        _pveSceneLayer.StartButtonTutorialArrow.SetActive(true);
                        Share.PrimaryScenes.QuestDialog.ShowCustom("helpersmall",
                            LangUtils.Lang("Pve.ForgetStart"), false, true);
                        return;
                    }
                }
            }
            StatisticUtils.HomeFromWorld();
            Share.PrimaryScenes.HomeScene.Layer.AchievementsBlock.ForceShowingHand();
            Close();
        }

        private void OnStartButton()
        {
            // Outside the tutorial, pressing start hides the start-button hint arrow.
            if (!QuestsUtils.InTutorial())
                _pveSceneLayer.StartButtonTutorialArrow.SetActive(false);
            ApplyPath(false);
        }

        private void OnStopButton()
        {
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("Pve.ExpeditionStopAsc"), DoStop);
        }

        private void OnImmediateButton()
        {
            DoImmediate();
        }

        /// <summary>
        /// Aims at the average cell centre of the next demo island and pulls back further for
        /// larger islands. mulDistance is 1 + sqrt(cells - 1)/5, so 5 cells give 1.4: the camera
        /// sits 14 units back and 8.4 high.
        /// </summary>
        private void  OnNextDemoIsland()
        {
            _lastDemoIsland = _objectsAndIcons.GetNextDemoIsland();
            Vector3 center = new Vector3();
            foreach (Vector position in _lastDemoIsland.PVectors)
            {
                center += ViewPve.CellCenter2View(position);
            }
            center /= _lastDemoIsland.PVectors.Length;
            MoveCameraToIsland(center, 1 + Mathf.Sqrt(_lastDemoIsland.PVectors.Length-1)/5f, 1);
        }

        /// <summary>
        /// Forces a redraw, then checks and applies instant sailing. Lack of resources opens a
        /// not-enough dialog whose callback calls this method again. NotAvailable is ignored
        /// silently, and other replies are logged.
        /// </summary>
        private void DoImmediate()
        {
            NeedFullUpdate();
            var reply = Service.ImmediateSail(true, false);
            if (reply == PveReply.Success)
            {
                Service.ImmediateSail(true, true);
            }
            else if (reply == PveReply.NoResources)
            {
                var compeSteam = Map.Path.ImmediateCompleteCost(true);
                MessageBoxLayer.ShowNotEnough(compeSteam, DoImmediate, null);
            }
            else if (reply != PveReply.NotAvailable)
            {
                Debug.LogError("[PVE] Error do immediate " + reply);
            }
        }

        /// <summary>
        /// Does nothing while idle, exploring or returning. Otherwise the path is reset, exploring
        /// starts automatically if possible, the ship animation restarts and the camera snaps to
        /// the ship.
        /// </summary>
        private void DoStop()
        {
            if (Map.Path.Status == PveStatus.Idle || Map.Path.Status == PveStatus.Explore || Map.Path.Status == PveStatus.Return)
            {
                return; // can't cancel
            }
            Service.ResetPath(true);
            AutoStartExploring();
            _objectsAndIcons.RestartAnimation();
            CenterCameraOnMyShip(false, true);
        }

        /// <summary>
        /// Автоматически начать исследование, если корабль стоит
        /// и рядом есть неисследованные клетки
        /// </summary>
        private void AutoStartExploring()
        {
            // Only when idle. Any in-map neighbour that is neither revealed nor explored
            // qualifies, and then an empty direction list is sent as the path.
            if (Map.Path.Status == PveStatus.Idle)
            {
                var pos = Map.Path.Position;
                bool nonExplored = false;
                for (int i = 0; i != PveMapConfig.Neighbors.Length; ++i)
                {
                    var neighbor = pos + PveMapConfig.Neighbors[i];
                    if (Map.ConfigMap.InMap(neighbor) && !Map.Revealed(neighbor) && !Map.Explored(neighbor))
                    {
                        nonExplored = true;
                        break;
                    }
                }
                if (nonExplored)
                {
                    List<Vector> dirs = new List<Vector>();
                    var reply = Service.SetPath(dirs, false);
                    if (reply == PveReply.Success)
                    {
                        Service.SetPath(dirs, true);
                    }
                    else
                    {
                        Debug.LogError("[PVE] Error auto start exploring=" + reply);
                    }
                }
            }
        }

        /// <returns>True если обработан как релевантый клик</returns>
        private bool DoCellClick(Vector pos)
        {
            if (Map.Explored(pos))
            {
                // Отправить на исследование
                DoReveal(pos);
                return true;
            }
            // Напомнить про кнопку начала экспедиции, если пользователь нажал на конец нового пути
            CheckShowStartFlyingHint(pos);

            if (!Map.Revealed(pos))
            {
                // Попытаться найти ближайшую известную клетку с открытым содержимым
                return DoPveRouteInfo(pos);
            }

            // Выбор действия на основании содержимого клетки
            ICellContent cellContent = Map[pos].Content;
            if (cellContent == null)
            {
                // Проверка: вдруг здесь можно запустить квест
                var quest = QuestsUtils.QuestForPoint(pos);
                if (quest != null)
                {
                    if (Application.isEditor)
                    {// DEBUG
                        Debug.Log("[PVE] Click to " + pos + " QuestForPoint=" + quest);
                    }
                    DoQuestPoint(pos, Vector3.zero);
                    return true;
                }
                // Клик на клетку базы: показать панель инфы маршрута
                if (pos == Map.Path.HqPosition)
                {
                    ShowPveRouteInfo(pos, ModelToScreen(pos));
                    return true;
                }
            }
            else
            {
                if (Application.isEditor) // DEBUG
                    Debug.Log("[PVE] Click to " + pos + " cellContent=[" + cellContent.GetType().Name + "] " + cellContent);
                if (cellContent is PveFight)
                {
                    DoMonsterClick(((PveFight) cellContent).FirstMonsterId, pos);
                }
                else if (cellContent is PveTreasure)
                {
                    var treasure = (PveTreasure)cellContent;
                    if (treasure.Remote)
                    {
                        DoCollectRemoteTreasure(treasure.Resources, pos);
                    }
                    else
                    {
                        DoTreasureClick(treasure.Resources, pos);
                    }
                }
                else if (cellContent is PveCampaign)
                {
                    DoStartCampaign(((PveCampaign) cellContent).Name, ViewPve.CellCenter2View(pos));
                }
                else if (cellContent is PveWork)
                {
                    DoStartWork(pos);
                }
                else if (cellContent is PveNpc)
                {
                    DoStartNpc(((PveNpc) cellContent).Name, ViewPve.CellCenter2View(pos));
                }
                else
                {
                    UnityEngine.Debug.LogWarning("[PVE] Click to " + pos + " undefined cellContent=" + cellContent);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Показать подсказку на кнопке 'СТАРТ'
        /// </summary>
        private void CheckShowStartFlyingHint(Vector pos)
        {
            if (!_pathView.HasNewPath || QuestsUtils.InTutorial() || Share.User.HqLevel > 3)
                return;
            var revealed = Map.Revealed(pos);
            if (revealed && _pathView.CursorPosition == pos ||
                !revealed && _pathView.CursorPosition.SDistanceTo(pos) <= 1)
            {
                _pveSceneLayer.ShowStartButtonTutorialArrowWhile(3);
            }
        }

        /// <summary>
        /// Blocked unless the tutorial allows Reveal on this cell. On success the cell is
        /// remembered for the effect in Update, the reveal is applied, statistics are recorded and
        /// a redraw is forced. NotExplored on a cell that can never be explored shows a Closed
        /// warning; other failures are logged.
        /// </summary>
        private void DoReveal(Vector position)
        {
            if (!IsUnblocked(UnblockedAction.Reveal, position))
                return;

            _lastRevealedPos = null;
            var reply = Service.Reveal(position, false);
            if (reply == PveReply.Success)
            {
                _lastRevealedPos = position;
                Service.Reveal(position, true);
                StatisticUtils.Reveal(position);
                NeedFullUpdate();
            }
            else if (reply == PveReply.NotExplored && IsCellClosed(position))
            {
                MessageBoxLayer.Warning(LangUtils.Lang("Pve.Closed"), true);
            }
            else
            {
                Debug.LogError("[PVE] DoReveal at " + position + " reply=" + reply);
            }
        }

        private bool IsCellClosed(Vector position)
        {
            // A configured explore time of TimeSpan.MaxValue marks a cell that can never be
            // explored.
            var exploreTime = Map.ConfigMap.GetCell(position).ExploreTime;
            return exploreTime >= TimeSpan.MaxValue;
        }

        /// <summary>
        /// Ignored in demo, while another campaign is pending, when the tutorial disallows it at
        /// this cell, during an animation in the tutorial, or in a quest dialog. The pose is saved,
        /// the camera flies in at campaign speed, and CameraUpdate opens the layer once the camera
        /// stops. Completion state is recorded now, so OnActivated can tell whether the battle
        /// finished the campaign.
        /// </summary>
        private void DoStartCampaign(string campaignName, Vector3 worldPosition)
        {
            if (Share.IsDemo)
                return;
            var posModel = ViewPve.View2Model(worldPosition);
            if (_openCampaignAfterCameraStop != null || !IsUnblocked(UnblockedAction.Campaign, posModel) || 
                    (Share.PveAnimator.InAnimation && QuestsUtils.InTutorial()) || QuestsUtils.InDialog())
                return;

            if (QuestsUtils.InTutorial())
            {
                StatisticUtils.PlantTap();
            }

            _saveCameraState = Share.Graphics.Camera3D.GetCameraState();
            MoveCameraToCampaign(worldPosition, false);

            _openCampaignAfterCameraStop = DescriptionsUtils.DescriptionByName<Campaign>(CampaignConfig, campaignName, true);
            _waitCameraMoving = true;

            _lastAttackCampaignName = campaignName;
            _lastAttackCampaignWordPos = worldPosition;
            _lastAttackCampaignIsDone = IsPveCampaignDone(campaignName);

            // Статистика клика по кампании
            PveUtils.OnCompanyClick(campaignName, posModel, _objectsAndIcons.GetFactoryIdAt(posModel));
        }

        /// <summary>
        /// Переместить камеру к кампании
        /// </summary>
        private void MoveCameraToCampaign(Vector3 worldPosition, bool fast)
        {
            // fast means an instant move; otherwise the camera moves at campaign speed.
            MoveCameraToCampaign(worldPosition, fast ? float.MaxValue : CampaignCameraSpeedMul);
        }

        /// <summary>
        /// Keeps the camera's horizontal bearing. The camera is placed 10 units from the target,
        /// back along the camera-to-target direction, at height 6. It faces the target with that
        /// yaw and a fixed 28 degree pitch. Example: a camera west of the target ends 10 units west
        /// of it.
        /// </summary>
        private void MoveCameraToCampaign(Vector3 worldPosition, float speed)
        {
            Transform cameraTransform = Share.Graphics.Camera3D.CameraRaw.transform;
            Vector3 direction = worldPosition - cameraTransform.position;
            direction.y = 0;
            Vector3 position = worldPosition - direction.normalized*CampaignCameraDist;
            position.y = CampaignCameraY;
            direction = worldPosition - position;
            direction.y = 0;
            Vector3 rotation = Quaternion.LookRotation(direction).eulerAngles;
            rotation.x = CampaignCameraRotateX;
            Share.Graphics.Camera3D.MoveTo(position, Quaternion.Euler(rotation), speed);
        }

        /// <summary>
        /// Same placement as the campaign close-up, but distance and height are multiplied by
        /// mulDistance; the pitch stays 28 degrees.
        /// </summary>
        private void MoveCameraToIsland(Vector3 worldPosition, float mulDistance, float speed)
        {
            Transform cameraTransform = Share.Graphics.Camera3D.CameraRaw.transform;
            Vector3 direction = worldPosition - cameraTransform.position;
            direction.y = 0;
            Vector3 position = worldPosition - direction.normalized*CampaignCameraDist * mulDistance;
            position.y = CampaignCameraY * mulDistance;
            direction = worldPosition - position;
            direction.y = 0;
            Vector3 rotation = Quaternion.LookRotation(direction).eulerAngles;
            rotation.x = CampaignCameraRotateX;
            Share.Graphics.Camera3D.MoveTo(position, Quaternion.Euler(rotation), speed);
        }

        /// <summary>
        /// While the campaign layer shows, the map layer is hidden, and so is chat outside the
        /// tutorial. Closing without a campaign layer only restores those. The layer is moved last
        /// among its siblings so it draws on top.
        /// </summary>
        private void SetVisibleCampaignLayer(bool open)
        {
            _pveSceneLayer.Active = !open;
            if (!QuestsUtils.InTutorial())
            {
                Share.PrimaryScenes.Chat.Active = !open;
            }
            if (!open && _campaignLayer == null)
            {
                return;
            }
            _campaignLayer.Active = open;
            _campaignLayer.RectTransform().SetAsLastSibling();
        }

        /// <summary>
        /// Called by the campaign layer before a battle. The flag makes OnActivated, after the
        /// battle, restore the pose and replay the campaign view.
        /// </summary>
        private void OnPrepareStartCampaignBattle()
        {
            _returnCameraToSavedState = true;
        }

        /// <summary>
        /// Clearing the name stops OnActivated's return-from-battle logic. The return flag sends
        /// the camera back on the next CameraUpdate.
        /// </summary>
        private void OnCloseCampaign()
        {
            _openCampaignAfterCameraStop = null;
            _lastAttackCampaignName = null;
            _returnCameraToSavedState = true;

            SetVisibleCampaignLayer(false);
        }

        /// <summary>
        /// Empty names are ignored; other names are only logged.
        /// </summary>
        private void DoStartNpc(string name, Vector3 worldPosition)
        {
            if (string.IsNullOrEmpty(name))
                return;
            Debug.LogWarning("[PVE] DoStartNpc. name=" + name);
        }

        /// <summary>
        /// Shines the quest's button if there is one. For a tap-to-close quest it checks and
        /// applies the close; TooFar and Sailing show warnings, and other failures stay silent. For
        /// other quests, route info opens only when screen coordinates are nonzero, which
        /// DoCellClick and the reveal in Update never pass.
        /// </summary>
        private void DoQuestPoint(Vector position, Vector3 screencoords)
        {
            if (Share.IsDemo)
                return;

            Quest quest = QuestsUtils.QuestForPoint(position);
            // animate point
            if (quest != null)
            {
                PveQuestButton btn = _pveSceneLayer.QuestButton(quest.Id);
                if (btn != null)
                {
                    btn.AnimateShine();
                }
            }

            // Check quest closing action
            if (quest != null && quest.CompleteCondition is TapCloseCondition)
            {
                var res = Share.Client.Pve.TapClose(quest.Id, false);
                string errorMessage = null;
                if (res == PveReply.Success)
                {
                    Share.Client.Pve.TapClose(quest.Id, true);
                }
                else if (res == PveReply.TooFar)
                {
                    errorMessage = "Pve.ErrorToFar";
                }
                else if (res == PveReply.Sailing)
                {
                    errorMessage = "Pve.ErrorSailing";
                }
                if (errorMessage != null)
                {
                    MessageBoxLayer.Warning(LangUtils.Lang(errorMessage), true);
                }
            }
            else if (screencoords != Vector3.zero)
            {
                DoPveRouteInfo(position);
            }
        }

        /// <summary>
        /// Acts only when unloading returned a result. Amounts are truncated to int and shown at
        /// the ship's cell. The text offset is used only when both gold and steam are positive.
        /// </summary>
        private void DoUnloadHold()
        {
            var unload = PveUtils.DoUnloadHold();
            if (unload != null)
            {
                NeedFullUpdate();
                int gold = (int)unload.Value.Gold;
                int steam = (int)unload.Value.Steam;
                var center = ViewPve.CellCenter2View(Map.Path.Position);
                bool isUseTextOffset = gold > 0 && steam > 0;
                // resource icon animation
                if (gold > 0)
                {
                    _objectsAndIcons.ShowResourceCollectEffect(ResourceId.Gold, gold, center, isUseTextOffset);
                    _pveSceneLayer.ShowResourceCollectEffect2D(ResourceId.Gold, gold, center);
                }
                if (steam > 0)
                {
                    _objectsAndIcons.ShowResourceCollectEffect(ResourceId.Steam, steam, center, isUseTextOffset);
                    _pveSceneLayer.ShowResourceCollectEffect2D(ResourceId.Steam, steam, center);
                }
            }
        }

        public void OnCollectResourcesFromPve(ResourceId resourceId, int count, Vector position)
        {
            OnCollectResourcesFromPve(resourceId, count, position, false);
        }

        /// <summary>
        /// The 2D effect receives false for gems and true for every other resource.
        /// </summary>
        public void OnCollectResourcesFromPve(ResourceId resourceId, int count, Vector position, bool useTextOffset)
        {
            _objectsAndIcons.ShowResourceCollectEffect(resourceId, count, position, useTextOffset);
            _pveSceneLayer.ShowResourceCollectEffect2D(resourceId, count, position, resourceId != ResourceId.Gems);
        }

        /// <summary>
        /// The text offset is used whenever more than one resource type is positive. Gold 50 with
        /// steam 20 gives offsetedEffects 2, so both effects are offset; gold alone is not. Zero
        /// amounts are skipped.
        /// </summary>
        public void OnCollectResourcesFromPve(Resources reward, Vector position)
        {
            int offsetedEffects = 0;
            if (reward.Gems > 0) offsetedEffects++;
            if (reward.Gold > 0) offsetedEffects++;
            if (reward.Steam > 0) offsetedEffects++;
            bool haveMoreResources = offsetedEffects > 1;

            if (reward.Gems > 0)
                OnCollectResourcesFromPve(ResourceId.Gems, (int) reward.Gems, position, haveMoreResources);
            if (reward.Gold > 0)
                OnCollectResourcesFromPve(ResourceId.Gold, (int) reward.Gold, position, haveMoreResources);
            if (reward.Steam > 0)
                OnCollectResourcesFromPve(ResourceId.Steam, (int) reward.Steam, position, haveMoreResources);
        }

        /// <summary>
        /// Ignored in demo and while the ship is already working; otherwise the work popup opens at
        /// the cell.
        /// </summary>
        private void DoStartWork(Vector workpoint)
        {
            if (Share.IsDemo)
                return;
            // Проверка, что уже работаем
            if (Map.Path.Status == PveStatus.Work)
            {
                return;
            }

            ShowPveWorkInfo(workpoint, ModelToScreen(workpoint));
        }

        private void DoTreasureClick(Resources reward, Vector cell)
        {
            if (Share.IsDemo)
                return;
            ShowPveTreasureInfo(reward, cell);
        }

        /// <summary>
        /// Remote treasures are collected in place without a popup, and a redraw is forced whatever
        /// the reply.
        /// </summary>
        private void DoCollectRemoteTreasure(Resources reward, Vector pos)
        {
            var reply = Service.Collect(pos, false);
            if (reply == PveReply.Success)
            {
                Service.Collect(pos, true);
                OnCollectResourcesFromPve(reward, pos);
            }
            else
            {
                Debug.LogWarning("[PVE] Error=" + reply + " collect remote treasure at " + pos);
            }
            NeedFullUpdate();
        }

        /// <summary>
        /// An id missing from the monster config is logged and a redraw is forced; otherwise the
        /// monster popup opens on the cell.
        /// </summary>
        private void DoMonsterClick(int id, Vector cell)
        {
            if (Share.IsDemo)
                return;
            PveMonster monster;
            if (!Config.Monsters.HasMonster(id))
            {
                Debug.LogError("[PVE] Unknown monster id=" + id + " at cell " + cell);
                NeedFullUpdate();
                return;
            }
            monster = Config.Monsters[id];
            ShowPveMonsterInfo(monster, cell);
        }

        /// <summary>
        /// For a hidden cell, it first looks for a nearby point of the drawn path, then for the
        /// nearest revealed cell from the last cached ship position. Info is shown for the cell
        /// found but placed at the tapped cell's screen point. Returns false when neither search
        /// finds a cell.
        /// </summary>
        private bool DoPveRouteInfo(Vector pos)
        {
            if (Map.Revealed(pos))
            {
                ShowPveRouteInfo(pos, ModelToScreen(pos));
                return true;
            }

            {
                var nearRevealed = _pathView.GetNearbyPathPoint(pos);

                if (nearRevealed == null)
                {
                    nearRevealed = PveUtils.FindNearRevealed(pos, _lastShipPosition, Map);
                }

                if (nearRevealed != null)
                {
                    ShowPveRouteInfo(nearRevealed.Value, ModelToScreen(pos));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Переместить камеру так, чтобы позиция квеста оказалась на трети экрана слева
        /// </summary>
        private void OnQuestInfo(int questId)
        {
            Vector pos = GetQuestPositionOnMap(questId);
            Vector3 screenCenter = CameraUtils.ProjectCenterToPlane(Share.Graphics.Camera3D.CameraRaw);
            Vector3 screenLeft = CameraUtils.ProjectViewportToPlane(Share.Graphics.Camera3D.CameraRaw, 0.33f, 0.5f);
            Vector3 posW = ViewPve.CellCenter2View(pos);
            if (pos != Vector.Zero)
            {
                // No move when the quest is already within 0.1 units of that spot.
                if ((posW - screenLeft).sqrMagnitude > 0.01f)
                {
                    MoveCamera(posW + (screenCenter - screenLeft), 3);
                }
            }
        }

        /// <summary>
        /// Returns Vector.Zero when the quest or its points are missing, and the only point when
        /// there is one. Otherwise it returns the point with content nearest the ship by
        /// SDistanceTo. For campaign quests, fights with the wrong mob are skipped, and work points
        /// add the CanStartWork penalty.
        /// </summary>
        private Vector GetQuestPositionOnMap(int questId)
        {
            // Получить координаты квеста на карте
            Quest quest = Share.ConfigCity.Quest[questId];
            if(quest == null)
                return Vector.Zero;

            Vector[] questPoints = quest.Points;
            if(questPoints == null || questPoints.Length == 0f)
                return Vector.Zero;

            Vector questPos = questPoints[0];
            if (questPoints.Length > 1)
            {
                var map = Map;
                var shipPos = Map.Path.Position;
                // Когда противники кампании, то ищем ближайшего видимого противника в множестве квеста
                bool isCampaign = quest.StartAction is SpawnMonsterAction;
                int nearestDistance = int.MaxValue;
                for (int i = 0; i < questPoints.Length; i++)
                {
                    Vector questPoint = questPoints[i];
                    ICellContent content = map[questPoint].Content;
                    // При отсутствии видимого содержимого - искать дальше
                    if(content == null)
                        continue;
                    // Проверить, что монстр подходит квесту
                    if (isCampaign && content is PveFight && !PveUtils.IsCorrectQuestMob(quest, content as PveFight))
                        continue;
                    int distance = questPoint.SDistanceTo(shipPos);
                    if (content is PveWork)
                        distance += CanStartWork(questPoint);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        questPos = questPoint;
                    }
                }
                // Если не нашли подходящую точку, берем ближайшую с любым содержимым
                if (nearestDistance == int.MaxValue)
                {
                    for (int i = 0; i < questPoints.Length; i++)
                    {
                        Vector questPoint = questPoints[i];
                        var mapCell = map[questPoint];
                        // Клетка без содержимого не подходит
                        if (mapCell.Content == null)
                            continue;
                        int distance = questPoint.SDistanceTo(shipPos);
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            questPos = questPoint;
                        }
                    }
                }
            }
            return questPos;
        }

        /// <summary>
        /// Turns a work check reply into a distance penalty: 0 when only distance, sailing or
        /// returning blocks the work, 10 when unexplored, 200 when unrevealed, and 1000000
        /// otherwise. Example: an unrevealed work 3 cells away scores 203 and loses to a fight 5
        /// cells away.
        /// </summary>
        private int CanStartWork(Vector pos)
        {
            var reply = Service.Work(pos, false);
            if (reply == PveReply.Success || reply == PveReply.TooFar || reply == PveReply.Sailing || reply == PveReply.Returning) return 0;
            if (reply == PveReply.NotExplored) return 10;
            if (reply == PveReply.NotRevealed) return 200;
            return 1000000;
        }

        /// <summary>
        /// Places the popup at the screen point, then shifts it so its border object lies inside
        /// the UI canvas. GetWorldCorners orders corners bottom-left, top-left, top-right,
        /// bottom-right, which is why indices 0, 1 and 2 are read. Example: a border object whose
        /// left edge is 20 units past the canvas edge moves the popup 20 units right. Without a
        /// border object the popup is not clamped.
        /// </summary>
        private void PositionInfoLayer(TipLayer info, Vector3 screenCoord)
        {
            screenCoord.z = 0;
            var rectTrans = info.RectTransform();
            rectTrans.position = screenCoord;
            // Если у информационного прямоугольника указан "контрольный" объект,
            // то его нужно целиком разместить в пределах экранного прямоугольника
            if (info.BroderObject == null)
                return;
            var rect = info.BroderObject.RectTransform();
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float minX = corners[0].x;
            float maxX = corners[2].x;
            float minY = corners[0].y;
            float maxY = corners[1].y;
            var size = Share.UiEngine.UiCanvas.gameObject.RectTransform();
            Vector3[] uiCorners = new Vector3[4];
            size.GetWorldCorners(uiCorners);
            float dlt;
            if ((dlt = uiCorners[0].x - minX) > 0)
            {
                screenCoord.x += dlt;
            }
            if ((dlt = uiCorners[2].x - maxX) < 0)
            {
                screenCoord.x += dlt;
            }
            if ((dlt = uiCorners[1].y - maxY) < 0)
            {
                screenCoord.y += dlt;
            }
            if ((dlt = uiCorners[0].y - minY) > 0)
            {
                screenCoord.y += dlt;
            }
            rectTrans.position = screenCoord;
        }

        /// <summary>
        /// Created once, hidden and given route-button callbacks from the path view; on every call
        /// it is filled, shown and positioned over the cell.
        /// </summary>
        private void ShowPveMonsterInfo(PveMonster monster, Vector cell)
        {
            if (_monsterInfoLayer == null)
            {
                _monsterInfoLayer = InstantiateLayer<PveMonsterInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
                _monsterInfoLayer.InitRouteButton(_pathView.OnClickFlyTo, _pathView.CanFlyTo);
                _monsterInfoLayer.Active = false;
            }
            _monsterInfoLayer.Set(monster, cell);
            _monsterInfoLayer.Active = true;
            PositionInfoLayer(_monsterInfoLayer, ModelToScreen(cell));
        }

        /// <summary>
        /// Same lazy setup as the monster popup, filled with the reward.
        /// </summary>
        private void ShowPveTreasureInfo(Resources reward, Vector cell)
        {
            if (_treasureInfoLayer == null)
            {
                _treasureInfoLayer = InstantiateLayer<PveTreasureInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
                _treasureInfoLayer.InitRouteButton(_pathView.OnClickFlyTo, _pathView.CanFlyTo);
                _treasureInfoLayer.Active = false;
            }
            _treasureInfoLayer.Set(reward, cell);
            _treasureInfoLayer.Active = true;
            PositionInfoLayer(_treasureInfoLayer, ModelToScreen(cell));
        }

        /// <summary>
        /// Unlike the other popups, it is positioned at the caller's screen point, and confirming
        /// calls StartWorkConfirmed.
        /// </summary>
        private void ShowPveWorkInfo(Vector workpoint, Vector3 screenCoord)
        {
            if (_workInfoLayer == null)
            {
                _workInfoLayer = InstantiateLayer<PveWorkInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
                _workInfoLayer.InitRouteButton(_pathView.OnClickFlyTo, _pathView.CanFlyTo);
                _workInfoLayer.Active = false;
            }
            _workInfoLayer.Set(workpoint, StartWorkConfirmed);
            _workInfoLayer.Active = true;
            PositionInfoLayer(_workInfoLayer, screenCoord);
        }

        private void ShowPveRouteInfo(Vector pos, Vector3 screenCoord)
        {
        }

        /// <summary>
        /// Created on first use and shown with the result.
        /// </summary>
        internal void ShowPveFightResult(Vector eventPosition, PveFightResult result)
        {
            if (FightResultLayer == null)
            {
                FightResultLayer = InstantiateLayer<PveFightResultLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            }
            FightResultLayer.Set(result);
            FightResultLayer.Active = true;
        }

        /// <summary>
        /// Applies the work and forces a redraw.
        /// </summary>
        private void StartWorkConfirmed(Vector workPoint)
        {
            Service.Work(workPoint, true);
            NeedFullUpdate();
        }

        /// <summary>
        /// Start button handling. With no drawn path it warns and recentres, returning silently
        /// during an animation. At home with spare ship room and outside the tutorial it opens the
        /// army picker, which later calls ApplyPathSkipExploring. After picking, an empty ship,
        /// clan units included, is an error; while exploring, a confirmation is asked. Only then is
        /// the path checked and applied.
        /// </summary>
        private void ApplyPath(bool skipExploring, bool skipArmyPicking = false)
        {
            string errorMessage = null;
            if (!_pathView.HasNewPath)
            {
                if (Share.PveAnimator.InAnimation)
                    return;

                errorMessage = LangUtils.Lang("Pve.ErrorNeedPath");
                CenterCameraOnMyShip(false, 3);
            }
            else if (!skipArmyPicking && Share.User.Pve.Map.Path.AtHome && Share.User.Pve.Map.Ship.UnitsWeight < GetMyShipConfig().Room && !QuestsUtils.InTutorial())
            {
                Share.PrimaryScenes.ShowPveArmyPickerScene(ApplyPathSkipExploring, "Pve.ExpeditionStartButton");
            }
            else if (skipArmyPicking && Share.User.Pve.Map.Ship.UnitsWeight == 0 && Share.User.Pve.Map.Ship.ClanUnitsWeight == 0)
            {
                errorMessage = LangUtils.Lang("Pve.ErrorNoArmy");
            }
            else
            {
                if (!skipExploring && Map.Path.Status == PveStatus.Explore)
                {
                    MessageBoxLayer.ShowConfirmationDialog(
                        LangUtils.Lang("MessageBox.PveSkipExploring.Header"),
                        LangUtils.Lang("MessageBox.PveSkipExploring.Message"),
                        LangUtils.Lang("Pve.ExpeditionStartButton"), ApplyPathSkipExploring);
                    return;
                }
                else
                {
                    var reply = Service.SetPath(_pathView.Path, false);
                    // On success the statistics use the last drawn point, the path view is reset
                    // and a redraw is forced. Setting _lastMovingStopTime to 0 lets the
                    // auto-follow wait check pass once game time exceeds 3 seconds.
                    if (reply == PveReply.Success)
                    {
                        if (Map.Path.AtHome)
                        {
                            StatisticUtils.FlyOut(_pathView.Path[_pathView.Path.Count-1]);
                        }
                        StatisticUtils.SkyGoto(Map.Path.Position, _pathView.Path[_pathView.Path.Count-1]);
                        Service.SetPath(_pathView.Path, true);

                        _pathView.Reset();
                        NeedFullUpdate();
                        _lastMovingStopTime = 0;
                    }
                    else
                    {
                        Debug.LogWarning("[PVE] SetPath reply=" + reply);
                        // A full hold offers unloading, and NoUnits reopens the army picker.
                        if (reply == PveReply.StorageFilled)
                        {
                            MessageBoxLayer.ShowError(LangUtils.Lang("MessageBox.PveStorageFilled"),
                                DoUnloadHold, LangUtils.Lang("MessageBox.PveStorageFilledButton"));
                        }
                        else if (reply == PveReply.NoUnits)
                        {
                            Share.PrimaryScenes.ShowPveArmyPickerScene(ApplyPathSkipExploring, "Pve.ExpeditionStartButton");
                        }
                        else
                        {
                            errorMessage = LangUtils.Lang("Pve.ErrorWrongPath");
                        }
                    }
                }
            }
            if (errorMessage != null)
            {
                MessageBoxLayer.Warning(errorMessage, true);
            }
            // Buttons are refreshed on every outcome that reaches this point.
            UpdateButtons();
        }

        /// <summary>
        /// Re-entry after the picker or confirmation skips both the army picker and the exploring
        /// prompt.
        /// </summary>
        private void ApplyPathSkipExploring()
        {
            ApplyPath(true,  true);
        }

        /// <summary>
        /// Intersects the screen ray with the ground plane and converts the hit point to a map
        /// cell.
        /// </summary>
        private static Vector ScreenToModel(Vector2 screenPos)
        {
            Vector3 posOnPlane;
            CameraUtils.ScreenToPlane(Share.Graphics.Camera3D.CameraRaw, screenPos, out posOnPlane);
            return ViewPve.View2Model(posOnPlane);
        }

        /// <summary>
        /// World centre of the cell, projected to screen pixels.
        /// </summary>
        private static Vector3 ModelToScreen(Vector pos)
        {
            return Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(ViewPve.CellCenter2View(pos));
        }

        public void UpdateQuests()
        {
            _pveSceneLayer.UpdateQuests();
        }

        /// <summary>
        /// In the tutorial, back offers quitting; with the campaign layer open, back closes it;
        /// otherwise the base handling runs.
        /// </summary>
        protected override void BackButtonPressed()
        {
            if (QuestsUtils.InTutorial())
            {
                MessageBoxLayer.TryQuit();
            }
            else if (InCampaignLayer)
            {
                _campaignLayer.OnClose();
            }
            else
            {
                base.BackButtonPressed();
            }
        }
        /// <summary>
        /// Runs on entering the stack. If the ship animation is at its last point but still has
        /// events at other cells, those events are logged with the ship position, Seen and event
        /// count, and then ClearEvents is called.
        /// </summary>
        private void CheckShipStatus()
        {
            // Проверяем аномалию: корабль в последней точке пути,
            // но остались необработанные события в других клетках
            StringBuilder log = null;
            if (Share.PveAnimator.InAnimation && Share.PveAnimator.AtLastPoint() && Share.PveAnimator.HasNewEvents(true))
            {
                var shipPosition = Share.PveAnimator.GetPosition();
                var showed = false;
                foreach (var pveEvent in Share.PveAnimator.GetNewEventsAll())
                {
                    if (pveEvent.Position != shipPosition)
                    {
                        if (log == null)
                        {
                            log = new StringBuilder();
                        }
                        if (!showed)
                        {
                            showed = true;
                            log
                                .AppendLine("[Pve] Ship at last point, but has unfinished events.")
                                .AppendFormat("Ship pos={0}, Seen={1}, Events count={2}", shipPosition, Map.Path.Seen, Map.Path.Events.Count)
                                .AppendLine().AppendLine("Unfinished events:");
                        }
                        log.AppendLine(pveEvent.ToString());
                    }
                }
                if (showed)
                {
                    Share.PveAnimator.ClearEvents();
                }
            }

            if (log != null)
            {
                Debug.LogError(log);
            }
        }

        /// <summary>
        /// Hides every info popup that has been created.
        /// </summary>
        public void HideAllTipsLayers()
        {
            if (_monsterInfoLayer != null) _monsterInfoLayer.Active = false;
            if (_treasureInfoLayer != null) _treasureInfoLayer.Active = false;
            if (_workInfoLayer != null) _workInfoLayer.Active = false;
            if (_routeInfoLayer != null) _routeInfoLayer.Active = false;
        }

        /// <summary>
        /// Skipped when no select layer exists.
        /// </summary>
        public void ShowNoobsArrows(bool pvp, bool pve)
        {
            if (_pveSelectLayer != null)
            {
                _pveSelectLayer.ShowNoobsArrows(pvp, pve);
            }
        }

        /// <summary>
        /// Only stores the id. UpdateNonTutorialStuff moves the camera once NothingShowing holds,
        /// and OnDeactivated drops the request.
        /// </summary>
        public void MoveToQuestOnActivate(int questId)
        {
            Debug.Log("[Pve] MoveToQuestOnActivate.questId=" + questId);
            _toQuestOnActivate = questId;
        }
    }
}
