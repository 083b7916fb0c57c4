/*
 * Runs the home-screen HUD layer. Init wires button callbacks and model events. Those events and
 * most state changes only set the _needUpdateVisibility flag, so LateUpdate recomputes visibility
 * of buttons, blocks and tutorial arrows at most once per frame from the tutorial quest, open
 * dialogs, the camera-rotation primer and demo/debug state. Several timers share the hint state: a
 * countdown that calls SetNoobsArrow, an end time that hides the arrow and then clears it, and a
 * rotation primer that steps from horizontal to vertical to closed as CameraMover flags get
 * cleared. ActiveChanged adds quest, hotkey and clan-war subscriptions on activation and removes
 * them on deactivation.
 */
using System;
using System.Collections;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Common;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Pve;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Platform = Unity.Utils.Platform;


namespace BelriNex.Unity.Game.Ui.Home
{
	public class HomeSceneLayer : UiLayerBase, ICollectResources2D
	{
		public UserLabelScript User;

		public GameObject Ratings;
		public GameObject Journal;
		public GameObject Settings;

		public GameObject Battle;
		public GameObject Shop;
		public GameObject ShopShine;
		public GameObject Dark;
		public GameObject BattleTutorialArrow;
		public GameObject ShopTutorialArrow;
		public GameObject ShopTutorialArrow2;


		public GameObject AchievesTutorialArrow;
		public GameObject ResetCameraTutorialArrow;


		public GameObject ResetCamera;
		public GameObject BaseEditorButton;

		public WorkersLayoutController WorkersController;
		public ShieldLayoutController ShieldController;
		public ResourcesPanelController ResourcesController;
		public RoboWavesBlock RoboWaves;
		public GameObject UnseenLeagueChanged;

		public GameObject ShopButtonNotifier;
		public GameObject ArmyOverviewButton;
		public HomeClanWarsBlock ClanWarsBlock;
		public HomeAchievementsBlock AchievementsBlock;
		public SpecialOfferButtonScript SpecialOffer;

		public TextMeshProUGUI FpsLabel;
		public Image ExperienceBar;

		/// <summary>
		/// Starts at -1 so the first UpdateExperienceBar call with a non-negative experience
		/// redraws the bar. After that it caches the last value drawn, so updates that leave
		/// experience unchanged are skipped.
		/// </summary>
		private long _currentExperience = -1;

		/// <summary>
		/// Dirty flag read and reset at the start of LateUpdate. Any number of NeedUpdateVisibility
		/// calls in one frame collapse into a single recompute.
		/// </summary>
		private bool _needUpdateVisibility;
		private bool _showFps;

		private UnseenNotifierIndicator _unseenLeagueChangedIndicator;
		private UnseenNotifierIndicator _buildingsAvailableIndicator;
		
		private UiProgressSmoothFiller _experienceFiller;

		/// <summary>
		/// Checked both before showing the offer button and before opening the offer automatically.
		/// Neither happens while a new building is being placed or a quest dialog is open.
		/// </summary>
		private bool CanShowSpecialOffer
		{
			get { return !Share.PrimaryScenes.HomeScene.SelectedNewBuilding() && !QuestsUtils.InDialog(); }
		}

		/// <summary>
		/// Set by DoEnterActions and DoAfterTutorialActions. While true, OnSpecialOfferAppeared
		/// opens the offer scene, and congratulations and robowave tips are held back.
		/// OpenSpecialOffer clears it, and so does UpdateSpecialOfferButtonState when there is no
		/// offer.
		/// </summary>
		private bool ForceShowOffer
		{
			get;
			set;
		}

		public int TipQuestId
		{
			get { return AchievementsBlock.TipQuestId; }
		}

		#region Inits

		private System.Action _onBaseEditor;
		private System.Action<bool, bool> _onBattle;

		private PlatformAuthButtonsPanel _platformAuthPanel;

		/// <summary>
		/// Stores the base-editor and battle callbacks and routes worker, shield and gems clicks to
		/// shop categories. It registers UI pools for the gold, steam and gems collect-effect
		/// prefabs with counts 4, 4 and 1, and subscribes clan events that only mark visibility
		/// dirty. It ends with OnReconnect so labels, notifiers and the auth panel match the
		/// current user.
		/// </summary>
		public void Init(System.Action onBaseEditor, System.Action<bool, bool> onBattle)
		{
			_onBaseEditor = onBaseEditor;
			_onBattle = onBattle;

			SpecialOffer.Init(OnSpecialOfferClicked, OnSpecialOfferAppeared);

			WorkersController.Click += () => { Share.PrimaryScenes.ShopScene.ShowBuilder(); };
			ShieldController.Buy += () => { Share.PrimaryScenes.ShopScene.ShowShieldCategory(); };
			ResourcesController.GemsClick += () => { Share.PrimaryScenes.ShopScene.ShowTreasureCategory(); };

			Share.Pools.UiPool.CreatePool(Share.PrefabLinks.GetUiResCollectPrefab(ResourceId.Gold), 4);
			Share.Pools.UiPool.CreatePool(Share.PrefabLinks.GetUiResCollectPrefab(ResourceId.Steam), 4);
			Share.Pools.UiPool.CreatePool(Share.PrefabLinks.GetUiResCollectPrefab(ResourceId.Gems), 1);
			
			_experienceFiller = new UiProgressSmoothFiller
			{
				FillerImage = ExperienceBar,
				MaxFillTime = 1.3f
			};

			Share.Client.Clan.ClanChanged += NeedUpdateVisibility;
			Share.Client.Clan.MemberChanged += (m) => { NeedUpdateVisibility(); };

			Share.Client.Info.Clan.Updated += ClanInfoUpdated;

			AchievementsBlock.SetAction((quest) => OnTipUpdated(quest));

			// Cached once here. OnResetCamera writes the local key the first time the button is
			// pressed.
			_resetCameraClicked = UserLocalData.Has(PrefKeys.ResetCameraClicked);
			// Read once. CanProcessNoobsArrowTimeout also enables the countdown for MakeArmy
			// quests when this is false.
			_autoArrowEnabled = SplitUtils.TipsAutoArrowEnabled();

			RoboWaves.SetSmallTipAction(OnRoboWaves);

			OnReconnect();
		}
		private System.Action _onTipUpdated;

		public void SetOnTipAction(System.Action onTipUpdated)
		{
			_onTipUpdated = onTipUpdated;
		}

		/// <summary>
		/// Runs when the achievements block reports a new tip quest. It drops the current arrow so
		/// LateUpdate re-evaluates it, makes the robo-waves block shine only when that quest
		/// completes through a ZorgWaveCondition, then notifies the listener set by SetOnTipAction.
		/// </summary>
		private void OnTipUpdated(int quest)
		{
			ClearNoobsArrow();
			var q = Share.ConfigCity.Quest[quest];
			RoboWaves.Shines(q != null && q.CompleteCondition is ZorgWaveCondition);

			if (_onTipUpdated != null)
				_onTipUpdated();
		}

		/// <summary>
		/// Only updates to the user's own clan trigger a refresh. Info for other clans is ignored.
		/// </summary>
		private void ClanInfoUpdated(ObjectId id, ClanInfo info)
		{
			if (id == Share.User.Clan)
				NeedUpdateVisibility();
		}

		#endregion Inits
		#region Rotation primer

		public void NeedUpdateVisibility()
		{
			_needUpdateVisibility = true;
		}

		private TutorialRotatePrimers _rotatePrimers;
		private bool _userLearnedRotateCamera;
		private bool _userLearnedTiltCamera;

		/// <summary>
		/// Does nothing if a primer already exists or on the web platform. It instantiates the
		/// touch or mouse variant under this layer and starts the horizontal step. It sets
		/// CameraMover.UglyCheckTutorialRotation, and LateUpdate watches for that flag to be
		/// cleared. The auth panel is hidden, and visibility is recomputed because an active primer
		/// counts as needHideManyStaff.
		/// </summary>
		public void ShowRotationPrimer()
		{
			if (_rotatePrimers != null)
				return;

			if (Platform.WebWithEditor)
			{ // webplayer can't show rotation tutorial
				return;
			}
			var t = Instantiate(Platform.MobileWithEditor ? Share.PrefabLinks.TutorialRotatesMiniPrefab : Share.PrefabLinks.TutorialRotatesMouseMiniPrefab);
			t.transform.SetParent(transform, false);
			_rotatePrimers = t.GetComponent<TutorialRotatePrimers>();
			_rotatePrimers.OnStateAnimationEnd += OnRotationPrimerStateEnd;
			_rotatePrimers.OnClose += OnRotationPrimerClose;

			_rotatePrimers.ShowHorizontal();
			CameraMover.UglyCheckTutorialRotation = true;
			CameraMover.UglyCheckTutorialVerticalRotation = false;

			_canShowAuthPanel = false;
			UpdatePlatformAuthPanelState();
			NeedUpdateVisibility();
		}

		/// <summary>
		/// The field is nulled before Destroy so that InRotationTutorial and LateUpdate stop
		/// treating the primer as present. Both camera check flags are reset. The learned flags are
		/// reported to statistics and then cleared, and the auth panel may show again.
		/// </summary>
		public void RemoveRotationPrimer()
		{
			if (_rotatePrimers == null)
				return;

			_rotatePrimers.OnStateAnimationEnd -= OnRotationPrimerStateEnd;
			_rotatePrimers.OnClose -= RemoveRotationPrimer;

			var g = (_rotatePrimers).gameObject;
			_rotatePrimers = null;
			Destroy(g);
			CameraMover.UglyCheckTutorialVerticalRotation = false;
			CameraMover.UglyCheckTutorialRotation = false;

			StatisticUtils.CameraTutorialFinished(_userLearnedRotateCamera, _userLearnedTiltCamera, false);

			_userLearnedRotateCamera = false;
			_userLearnedTiltCamera = false;

			_canShowAuthPanel = true;
			UpdatePlatformAuthPanelState();
			NeedUpdateVisibility();
		}

		/// <summary>
		/// Handles a close raised by the primer itself. After removal, an open quest dialog is
		/// asked to show its tutorial arrow again.
		/// </summary>
		private void OnRotationPrimerClose()
		{
			RemoveRotationPrimer();
			if (QuestsUtils.InDialog())
			{
				Share.PrimaryScenes.QuestDialog.ShowTutorialArrowIfCan();
			}
		}

		/// <summary>
		/// Runs when a step's animation ends. Horizontal advances to vertical and swaps which
		/// CameraMover flag is watched; vertical closes the primer. Both pass false, whereas
		/// LateUpdate passes true when the user has performed the move.
		/// </summary>
		private void OnRotationPrimerStateEnd()
		{
			if (_rotatePrimers.Horizontal)
			{
				CameraMover.UglyCheckTutorialRotation = false;
				CameraMover.UglyCheckTutorialVerticalRotation = true;
				_rotatePrimers.ShowVertical(false);
				return;
			}
			if (_rotatePrimers.Vertical)
			{
				CameraMover.UglyCheckTutorialVerticalRotation = false;
				_rotatePrimers.Close(false);
				return;
			}
		}

		#endregion Rotation primer

		/// <summary>
		/// The FPS label stays hidden until ShowFps is called. It then shows the first sample's
		/// rate with one decimal, for example 59.6.
		/// </summary>
		private void Update()
		{
			if (_showFps && FpsLabel != null)
			{
				FpsLabel.gameObject.SetActive(true);
				FpsLabel.text = Share.Graphics.Fps.Data(0).Fps.ToString("N1");
			}
		}

		#region Noobs arrow
		/// <summary>
		/// Default pause between automatic arrows, in seconds. UpdateIdleLimit may replace it with
		/// the server's TipArrowPause value.
		/// </summary>
		private const float IdleLimit = 300f;//seconds
		private float _noobsArrowEndTime;
		private float _idleLimit = IdleLimit;
		/// <summary>
		/// The first countdown runs for 240 seconds. Every later reset uses _idleLimit.
		/// </summary>
		private float _noobsArrowIdleTime = 240f;
		/// <summary>
		/// An arrow lives 13 seconds from when it is armed and goes invisible for the last 3. Armed
		/// at t=100, its arrows hide once the remaining time drops below 3 (after t=110), and it is
		/// cleared once t passes 113.
		/// </summary>
		private const float NoobsArrowDuration = 13f;
		private const float NoobsArrowInvisibleDuration = 3f;
		private bool _noobsArrowInvisible;
		private NoobsArrowType _noobArrow;

		/// <summary>
		/// Runs after Update in this order: the visibility recompute if dirty, the arrow countdown,
		/// primer progress, the reset-camera button, one-off statistics, the experience filler, the
		/// HQ-level-2 robo-wave check, arrow expiry, and then the congratulations and robowave-tip
		/// checks.
		/// </summary>
		private void LateUpdate()
		{
			if (_needUpdateVisibility)
			{
				_needUpdateVisibility = false;

				// In the editor the tutorial branch is always skipped by treating the tutorial
				// quest as 0.
				var tutorialQuest = QuestsUtils.TutorialQuest();
				if (Share.IsEditor)
					tutorialQuest = 0;
				// needHideManyStaff covers the rotation tutorial, the reset-camera arrow and demo
				// mode. A quest dialog at its last position counts as an offer dialog and does not
				// block the HUD.
				bool needHideManyStaff = _rotatePrimers != null || ResetCameraTutorialArrow.activeSelf || Share.IsDemo;
				bool isOfferDialog = QuestsUtils.InDialog() && Share.PrimaryScenes.QuestDialog.IsLastPosition();
				bool inDialog = (QuestsUtils.InDialog() && !isOfferDialog) || needHideManyStaff || Share.IsDemo;

				// Most HUD elements appear only outside blocking dialogs and outside the tutorial.
				bool showElements = !inDialog && tutorialQuest == 0;
				User.gameObject.SetActive(showElements);
				Ratings.gameObject.SetActive(showElements);
				// Requires an HQ level above 1 when the split shows the editor at level 2,
				// otherwise above 2. At HQ level 2 the button shows only under that split.
				BaseEditorButton.SetActive(showElements && BelriNex.Model.User.BuildingsUtils.HqLevel(Share.City.Buildings) > (SplitUtils.ShowEditorOnLevel2() ? 1 : 2));
				ShieldController.gameObject.SetActive(showElements);
				ArmyOverviewButton.gameObject.SetActive(showElements);
				ClanWarsBlock.gameObject.SetActive(showElements);
				if(showElements)
					ClanWarsBlock.UpdateEnabled();
				RoboWaves.gameObject.SetActive(showElements && HaveRoboWaves());
				// Settings stays reachable in debug builds even while other elements are hidden,
				// except in demo mode.
				Settings.gameObject.SetActive(showElements || (Share.IsDebug && !Share.IsDemo));

				var home = (HomeScene)Scene;
				// During a non-intro tutorial quest with a blocking dialog, any building selection
				// is dropped.
				if(inDialog && home.SelectedCount() > 0 && tutorialQuest != 0 && !QuestsUtils.IsTutorialIntro())
					home.SelectNone();

				Share.PrimaryScenes.Chat.Active = showElements;

				Journal.SetActive(showElements);
				WorkersController.gameObject.SetActive(showElements);

				// Passing showElements as usual makes the shop badge count 0 whenever the HUD is
				// hidden.
				UpdateShopButtonNotifier(showElements);

				ResourcesController.gameObject.SetActive(!needHideManyStaff);
				// Outside the tutorial, all arrows are first hidden and the current arrow type is
				// then re-applied, so clearing _noobArrow is enough to make its arrow disappear on
				// the next recompute.
				if (tutorialQuest == 0)
				{
					Battle.SetActive(!needHideManyStaff || Share.IsDemo);
					Shop.SetActive(!needHideManyStaff);
					AchievementsBlock.gameObject.SetActive(!needHideManyStaff);

					HideAllTutorialArrows();
					AchievesTutorialArrow.SetActive(false);
					Dark.SetActive(false);

					UpdateShopButtonShineState();

					// Skipped during the invisible tail of an arrow's lifetime, so arrows hidden
					// there stay hidden.
					if (_noobArrow != NoobsArrowType.None && !_noobsArrowInvisible)
					{
						AchievementsBlock.HideHand();
						var scene = Share.PrimaryScenes.HomeScene;
						scene.ClearHint();
						BelriNex.Model.Config.Quest q = null;
						switch (_noobArrow)
						{
							// If the scene can force-build one of the quest's buildings, that
							// takes over and the arrow is cleared. Otherwise, including when the
							// quest is missing or has no BuildCondition, the second shop arrow is
							// shown.
							case NoobsArrowType.Build:
								{//check buildings
									bool doBuild = true;
									q = Share.ConfigCity.Quest[TipQuestId];
									if (q != null)
									{
										var bc = q.CompleteCondition as BuildCondition;
										if (bc != null)
											foreach (int building in bc.Descriptions)
											{
												if (scene.ForceToBuild(building))
												{
													doBuild = false;
													break;
												}
											}
									}
									if (doBuild)
									{
										ShopTutorialArrow2.SetActive(true);
									}
									else
									{
										ClearNoobsArrow();
									}
									break;
								}
							// Tries each quest building at the quest's level, and the first one
							// the scene accepts clears the arrow. If none is accepted, nothing is
							// shown, though the type stays set until it expires.
							case NoobsArrowType.Upgrade:
								{
									q = Share.ConfigCity.Quest[TipQuestId];
									if (q != null)
									{
										var bc = q.CompleteCondition as BuildCondition;
										if (bc != null)
										{
											int[] bl = bc.Descriptions;
											int level = bc.Level;
											for (int i = 0; i < bl.Length; ++i)
											{
												if (scene.ForceToUpgradeBuilding(bl[i], level))
												{
													ClearNoobsArrow();
													break;
												}
											}
										}
									}
									break;
								}
							// All three battle types share one arrow. OnBattle reports to the
							// battle callback whether the arrow was Pvp or Pve.
							case NoobsArrowType.Battle:
							case NoobsArrowType.Pvp:
							case NoobsArrowType.Pve:
								BattleTutorialArrow.SetActive(true);
								break;
							case NoobsArrowType.ZorgsWave:
								RoboWaves.ShowArrow();
								break;
							// RemoveFlyer and MakeArmy act once through the scene and then clear
							// the arrow immediately.
							case NoobsArrowType.RemoveFlyer:
								scene.ForceToRemoveFlyer();
								ClearNoobsArrow();
								break;
							case NoobsArrowType.MakeArmy:
								scene.ForceToMakeArmy();
								ClearNoobsArrow();
								break;
						}
					}
				}
				else
				{
					// Tutorial branch. The Battle button shows only for PvE quests outside any
					// dialog. Its arrow shows unless the PvE scene exists with its select layer
					// active.
					ShopTutorialArrow2.SetActive(false);
					var q = Share.ConfigCity.Quest[tutorialQuest];
					Battle.SetActive(!inDialog && !QuestsUtils.InDialog() && q.IsPve());
					BattleTutorialArrow.SetActive(Battle.activeSelf &&
						(!Share.PrimaryScenes.PveSceneMade() || !Share.PrimaryScenes.PveScene.ActiveSelectLayer));

					bool newBuilding = home.SelectedNewBuilding();
					var bc = q.CompleteCondition as BuildCondition;
					// The shop is offered only for a level-1 build condition with no workers yet
					// and no new building selected. The Dark overlay backs whichever highlighted
					// button is shown.
					bool showNewHq = !newBuilding && bc != null && bc.Level == 1 && Share.City.Workers.Count == 0;
					Shop.SetActive(!inDialog && showNewHq);
					ShopTutorialArrow.SetActive(Shop.activeSelf);
					Dark.SetActive(Shop.activeSelf || Battle.activeSelf);

					// The achievements block shows during the achievements tutorial quest, with
					// its arrow. It also shows during the tutorial-complete quest, where the hand
					// is forced instead.
					bool achvTut = QuestsUtils.IsTutorialAchieves(q);
					bool achvShowOf = QuestsUtils.TutorialCompleteQuest == tutorialQuest;
					AchievementsBlock.gameObject.SetActive(!inDialog && (achvTut || achvShowOf));
					AchievesTutorialArrow.SetActive(AchievementsBlock.gameObject.activeSelf && achvTut);

					if (achvShowOf)
						AchievementsBlock.ForceShowingHand();

					// Once any worker exists, the quest dialog is hidden.
					if (Share.City.Workers.Count > 0)
					{//hide when we have workers
						Share.PrimaryScenes.QuestDialog.Active = false;
					}

					// Reopens the tutorial dialog at its last position only when all of these
					// hold: the battle button is hidden, no dialog is open (or only the extra
					// one), no intro is pending, no new building is selected, the quest is not
					// PvE, there are no workers, and it is not the robots-attack tutorial.
					if (!Battle.activeSelf)
						if (!QuestsUtils.InDialog() || QuestsUtils.InExtra())
							if (!_waitIntro && !newBuilding && !q.IsPve() && Share.City.Workers.Count == 0 && !QuestsUtils.IsTutorialRobotsAttackUs())
								Share.PrimaryScenes.QuestDialog.ShowLast(
									QuestEventType.Taken, tutorialQuest, TutorialDialogLast, false);

					// While the quest's first required building is being placed, the extra dialog
					// is shown if the quest has one; otherwise the dialog is hidden.
					if (!isOfferDialog && newBuilding)
					{
						if (bc != null && bc.Descriptions[0] == home.SelectedBuildingId())
						{
							if (q.ExtraDialog.Items != null)
							{
								Share.PrimaryScenes.QuestDialog.ShowLast(QuestEventType.Taken, tutorialQuest, null, true);
							}
							else
								Share.PrimaryScenes.QuestDialog.Active = false;
						}
					}

					// If the highlighted building is not the one selected and the scene accepts
					// the tutorial arrow for it, the camera moves there.
					var hb = QuestsUtils.TutorialHighlightedBuilding();
					if (hb != null && home.SelectedBuildingId() != hb.DescriptionId &&
					    !inDialog && home.TutorialArrow(hb, true, false))
						Share.Graphics.Camera3D.MoveToEx(hb.Position, 0.55f, 1f);
				}
			}

			// Counts down by scaled Time.deltaTime only while CanProcessNoobsArrowTimeout holds.
			// At zero, SetNoobsArrow resets the countdown to _idleLimit, so the arrow recurs once
			// per limit.
			if (CanProcessNoobsArrowTimeout())
			{
				if (_noobsArrowIdleTime <= 0f)
				{
					SetNoobsArrow();
				}
				else
				{
					_noobsArrowIdleTime -= Time.deltaTime;
				}
			}

			// Camera code clears the check flag once the user rotates or tilts, which marks the
			// step as learned. The primer advances only when CanChange is true; otherwise the same
			// check repeats next frame.
			if (_rotatePrimers != null)
			{
				if (!CameraMover.UglyCheckTutorialRotation && _rotatePrimers.Horizontal)
				{
					_userLearnedRotateCamera = true;
					if (_rotatePrimers.CanChange)
					{
						CameraMover.UglyCheckTutorialVerticalRotation = true;
						_rotatePrimers.ShowVertical(true);
					}
				}
				else if (!CameraMover.UglyCheckTutorialVerticalRotation && _rotatePrimers.Vertical)
				{
					_userLearnedTiltCamera = true;
					if (_rotatePrimers.CanChange)
						_rotatePrimers.Close(true);
				}
			}

			// The button is visible only when the camera is not animating and either zoom needs a
			// reset or the camera is rotated. Rotation counts outside the tutorial, or during the
			// primer or the reset-camera arrow.
			ResetCamera.SetActive(!Share.Graphics.Camera3D.AnimatorMoving && 
				((CameraUtilsEx.Rotated && (!QuestsUtils.InTutorial() || _rotatePrimers != null || (ResetCameraTutorialArrow != null && ResetCameraTutorialArrow.activeSelf))) 
				 || CameraUtilsEx.NeedToResetZoom()));

			// Reported once per instance for players below HQ level 4 who move the camera off its
			// default. The flag is not persisted.
			if (Share.User.HqLevel < 4 && ResetCamera.activeSelf && !QuestsUtils.InTutorial() && !_rotatedCamera)
			{
				_rotatedCamera = true;
				StatisticUtils.Camera(true);
			}
			_experienceFiller.Update();

			// At HQ level 2, outside dialogs, enter actions and the editor, this fires once per
			// install, guarded by the ZorgsAttacked local key. It requires 14 or more buildings,
			// more than one cannon turret, or any sniper turret.
			if (Share.User.HqLevel == 2 && !QuestsUtils.InDialog() && !Share.PrimaryScenes.HomeScene.InEnterActions && !Share.IsEditor)
			{
				int bc = Share.City.Buildings.Count;
				if (!BelriNex.Unity.Game.Common.UserLocalData.Has(BelriNex.Unity.Game.Common.PrefKeys.ZorgsAttacked))
				{
					if (bc >= 14 || Share.City.Buildings.CountType(SpecialBuilding.TurretCannon) > 1 || Share.City.Buildings.CountType(SpecialBuilding.TurretSniper) > 0)
					{
						int? w = Share.User.NextRoboWave();
						UserLocalData.Set(PrefKeys.ZorgsAttacked);
					}
				}
			}

			// _noobsArrowEndTime stays 0 until an arrow is armed, so the guard skips expiry for an
			// unarmed type.
			if (_noobArrow != NoobsArrowType.None)
			{
				if (_noobsArrowEndTime > 0)
				{
					if (_noobsArrowEndTime < Time.realtimeSinceStartup)
					{
						ClearNoobsArrow();
					}
					else if (!_noobsArrowInvisible)
					{
						if (_noobsArrowEndTime - Time.realtimeSinceStartup < NoobsArrowInvisibleDuration)
						{
							_noobsArrowInvisible = true;
							HideAllTutorialArrows();
						}
					}
				}
			}

			CheckShowCongratulations();

			CheckShowRobowaveTips();
		}

		/// <summary>
		/// Needs a positive tip quest id. Auto arrows must be enabled by the split, or the tip
		/// quest must have a MakeArmyCondition. It must also be outside the tutorial, dialogs and
		/// forced produce learning, with the achievements block shown.
		/// </summary>
		private bool CanProcessNoobsArrowTimeout()
		{
			if (TipQuestId <= 0)
				return false;

			var autoEnabled = _autoArrowEnabled;
			if (!autoEnabled)
			{
				var q = Share.ConfigCity.Quest[TipQuestId];
				if (q != null && q.CompleteCondition != null && q.CompleteCondition is MakeArmyCondition)
					autoEnabled = true;
			}
			return
				autoEnabled &&
					!QuestsUtils.InTutorial() &&
					!QuestsUtils.InDialog() &&
					!QuestsUtils.ForceLearnProduce() &&
						AchievementsBlock.Shown();
		}

		#endregion Noobs arrow

		private bool _showTipsOnActivate;
		/// <summary>
		/// Retried every LateUpdate while the flag is set. It waits for dialogs, offers, camera
		/// animation, enter actions, new-building placement and the congratulations layer. The flag
		/// clears only when ShowRobowaveTips finds the block visible.
		/// </summary>
		private void CheckShowRobowaveTips()
		{
			if (!_showTipsOnActivate)
				return;

			if (QuestsUtils.InDialog())
				return;

			if (ForceShowOffer || Share.PrimaryScenes.IsSpecialOfferActiveOrLoading())
				return;

			if (Share.Graphics.Camera3D.AnimatorMoving)
				return;

			var scene = Share.PrimaryScenes.HomeScene;
			if (scene.InEnterActions || scene.SelectedNewBuilding())
			{
				return;
			}

			//wait congratulations
			if (scene.CongratulationsLayer.Active || scene.CongratulationsLayer.Loading)
				return;

			ShowRobowaveTips();
		}

		/// <summary>
		/// Called every LateUpdate. The checks give dialogs, offers, camera animation and building
		/// placement priority over congratulations, and robowave tips in turn wait for
		/// congratulations to finish.
		/// </summary>
		public void CheckShowCongratulations()
		{
			if (!CongratulationsLayer.CongratulationsEnabled())
				return;

			if (QuestsUtils.InDialog())
				return;

			if (ForceShowOffer || Share.PrimaryScenes.IsSpecialOfferActiveOrLoading())
				return;

			if (Share.Graphics.Camera3D.AnimatorMoving)
				return;

			var scene = Share.PrimaryScenes.HomeScene;
			if (scene.InEnterActions || scene.SelectedNewBuilding())
			{
				return;
			}

			scene.CongratulationsLayer.Show(null);
		}

		/// <summary>
		/// Needs a next wave and the first robots quest taken or complete.
		/// </summary>
		private bool HaveRoboWaves()
		{
			return RoboWavesBlock.NextWave != null && Share.Quests.IsTakenOrComplete(QuestsUtils.FirstRobotsQuest);
		}

		private void HideAllTutorialArrows()
		{
			BattleTutorialArrow.SetActive(false);
			RoboWaves.HideArrow();
			ShopTutorialArrow.SetActive(false);
			ShopTutorialArrow2.SetActive(false);
		}

		/// <summary>
		/// Unlike ClearNoobsArrow, this also restarts the countdown and hides the arrows
		/// immediately, even when no arrow type is set.
		/// </summary>
		public void HideNoobsArrow()
		{
			_noobArrow = NoobsArrowType.None;
			_noobsArrowIdleTime = _idleLimit;
			_noobsArrowInvisible = false;
			HideAllTutorialArrows();
			NeedUpdateVisibility();
		}

		/// <summary>
		/// Does nothing when no arrow is set, so repeated calls do not mark visibility dirty.
		/// </summary>
		private void ClearNoobsArrow()
		{
			if (_noobArrow != NoobsArrowType.None)
			{
				_noobArrow = NoobsArrowType.None;
				_noobsArrowInvisible = false;
				NeedUpdateVisibility();
			}
		}

		/// <summary>
		/// Always restarts the countdown. It re-arms the 13-second lifetime only when the type
		/// changes or the old arrow is in its invisible tail. Armed at t=100, a repeat call at
		/// t=111 re-arms it until t=124, while a call at t=105 keeps the original end.
		/// </summary>
		public void SetNoobsArrow()
		{
			_noobsArrowIdleTime = _idleLimit;
			NoobsArrowType na = QuestsUtils.GetNoobsArrowTypeForQuest(TipQuestId);
			if (_noobArrow != na || _noobsArrowInvisible)
			{
				_noobsArrowInvisible = false;
				_noobArrow = na;
				_noobsArrowEndTime = Time.realtimeSinceStartup + NoobsArrowDuration;
				NeedUpdateVisibility();
			}
		}

		#region Resource collect

		public void ShowResourceCollectEffect2D(ResourceId resourceId, int count, Vector3 unityPosition)
		{
			ShowResourceCollectEffect2D(resourceId, count, unityPosition, false);
		}

		/// <summary>
		/// Does nothing while the layer is inactive or when the panel has no controller for the
		/// resource. itsGrave is passed on as 1, otherwise 0.
		/// </summary>
		public void ShowResourceCollectEffect2D(ResourceId resourceId, int count, Vector3 unityPosition, bool itsGrave)
		{
			if (!Active)
			{
				return;
			}
			ResourceLayoutController control = ResourcesController[resourceId];
			if (control != null)
			{
				ResourceCollectingUtils.RunCollectingEffect(this.RectTransform(), control.ResourceArrivingPosition, unityPosition, resourceId, count, control.AnimateIcon, itsGrave ? 1 : 0);
			}
		}

		#endregion

		/// <summary>
		/// The robots-attack tutorial plays a fake replay instead of a dialog, queued 100 ms later
		/// and only while the scene is active. PvE quests use the extra dialog and others the main
		/// dialog, both ending in TutorialDialogLast.
		/// </summary>
		internal void ShowTutorialDialog()
		{
			if (QuestsUtils.IsTutorialRobotsAttackUs())
			{
				if (Scene.Active)
					Share.ClientContext.Enqueue(StartFakeReplay, TimeSpan.FromMilliseconds(100f));
				return;
			}
			var q = QuestsUtils.TutorialQuest();

			if (Share.ConfigCity.Quest[q].IsPve())
			{
				Share.PrimaryScenes.QuestDialog.ShowExtra(QuestEventType.Taken, q,
					TutorialDialogLast);
			}
			else
				Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, q, true, TutorialDialogLast);

			NeedUpdateVisibility();
		}

		private void StartFakeReplay()
		{
			Share.PrimaryScenes.ShowFakeReplay();
		}

		/// <summary>
		/// Runs after the dialog's last line. It enables clicks and sets a follow-up action for
		/// PvE, set-name and intro quests, and always marks visibility dirty.
		/// </summary>
		private void TutorialDialogLast()
		{
			NeedUpdateVisibility();

			if (Share.ConfigCity.Quest[QuestsUtils.TutorialQuest()].IsPve())
			{
				Share.PrimaryScenes.QuestDialog.SetClickEnabled(true);
				Share.PrimaryScenes.QuestDialog.SetLastAction(NeedUpdateVisibility);
			}

			if (QuestsUtils.IsTutorialSetName())
			{
				Share.PrimaryScenes.QuestDialog.SetClickEnabled(true);
				Share.PrimaryScenes.QuestDialog.SetLastAction(() => RenameUserLayer.ShowDialog(false));
			}

			if (QuestsUtils.IsTutorialIntro())
			{
				SetIntroDialogLastAction();
			}
		}

		/// <summary>
		/// _waitIntro prevents setting this action twice and keeps LateUpdate from reopening the
		/// dialog. It is cleared once the intro scene is pushed, or when the layer deactivates. On
		/// mobile the auth panel is removed for good before the intro.
		/// </summary>
		private void SetIntroDialogLastAction()
		{
			if (!_waitIntro)
			{
				_waitIntro = true;

				Share.PrimaryScenes.QuestDialog.SetClickEnabled(true);
				Share.PrimaryScenes.QuestDialog.SetLastAction(() =>
				{
					if (Platform.MobileWithEditor)
					{
						_canShowAuthPanel = false;
						DestroyPlatformButtonsPanel();
					}

					Share.PrimaryScenes.IntroScene.PreloadScene(() =>
					{
						ShareUtils.Push(Share.PrimaryScenes.IntroScene);
						_waitIntro = false;
					});
				});
			}
		}

		/// <summary>
		/// Subscribed only while the layer is active.
		/// </summary>
		private void QuestComplete(int q)
		{
			AchievementsBlock.UpdateUnseen();
			NeedUpdateVisibility();
			if (q == QuestsUtils.TutorialCompleteQuest)
			{
				TutorialComplete();
			}
		}

		/// <summary>
		/// Refreshes the auth panel before the shared after-tutorial steps.
		/// </summary>
		public void ManualTutorialOff()
		{
			UpdatePlatformAuthPanelState();
			DoAfterTutorialActions();
		}

		public void TutorialComplete()
		{
			DoAfterTutorialActions();

			Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset, true);
		}

		/// <summary>
		/// If the welcome-reward layer is shown, this method is passed as its continuation and
		/// returns, to run again later. Deleting the stored show time makes the next CanForceOffer
		/// return true. The offer is then forced and the shop shine refreshed.
		/// </summary>
		public void DoAfterTutorialActions()
		{
			if (GetResourcesLayer.CheckShowSamsungWelcomeReward(DoAfterTutorialActions))
			{
				return;
			}

			ClearSpecialOfferPrefs();
			Share.PrimaryScenes.HomeScene.ShowHqFireworks();
			ForceShowOffer = true;
			UpdateSpecialOfferButtonState();
			UpdateShopButtonShineState();

			Share.ImageManager.UnloadUnusedImages(true);
		}

		private void ClearSpecialOfferPrefs()
		{
			PlayerPrefs.DeleteKey(SpecialOfferShownTimeKey);
		}

		/// <summary>
		/// A taken tutorial quest drops any selection, shows its dialog and moves the camera to the
		/// highlighted building if there is one. Other quests only refresh visibility.
		/// </summary>
		private void QuestTaken(int q)
		{
			Share.PrimaryScenes.HomeScene.DisableTutorialArrow();
			if (BelriNex.Model.Config.Quest.IsTutorial(q))
			{
				Share.PrimaryScenes.HomeScene.SelectNone();
				ShowTutorialDialog();
				if (QuestsUtils.TutorialHighlightedBuilding() != null)
					Share.Graphics.Camera3D.MoveToEx(QuestsUtils.TutorialHighlightedBuilding().Position, 0.55f, 1f);
			}
			else
			{
				NeedUpdateVisibility();
			}
		}

		public bool InTutorial
		{
			get { return QuestsUtils.InTutorial(); }
		}

		public bool InRotationTutorial
		{
			get
			{
				return _rotatePrimers != null ||
				       (ResetCameraTutorialArrow != null && ResetCameraTutorialArrow.activeSelf);
			}
		}

		public bool IsPvpPveArrowActive
		{
			get { return _noobArrow == NoobsArrowType.Pve || _noobArrow == NoobsArrowType.Pvp; }
		}

		protected override void OnEnterSceneStack()
		{
			base.OnEnterSceneStack();
			if (InTutorial)
			{
				ShowTutorialDialog();
			}
		}

		private bool _canShowAuthPanel = true;

		protected override bool HaveCloseAnimation
		{
			get { return false; }
		}

		/// <summary>
		/// Either transition restarts the arrow countdown. QuestTaken is subscribed only during the
		/// tutorial, while deactivation removes both quest handlers. Hotkeys are registered with
		/// this gameObject so RemoveAllForLayer drops them all, including the debug-only keys.
		/// </summary>
		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			_noobsArrowIdleTime = _idleLimit;
			if (value)
			{
				NeedUpdateVisibility();
				AchievementsBlock.UpdateUnseen();
				ClanWarsBlock.UpdateUnseen();
				ShieldController.Set();

				Share.PrimaryScenes.HomeScene.DisableTutorialArrow();

				{
					Share.Quests.QuestComplete += QuestComplete;

					if (InTutorial)
					{
						if (Share.City.Workers.Count == 0)
							Share.PrimaryScenes.HomeScene.SelectNone();

						Share.Quests.QuestTaken += QuestTaken;
						if (Share.PrimaryScenes.QuestDialog.Quest != QuestsUtils.TutorialQuest())
							ShowTutorialDialog();
					}
				}

				Share.Hotkeys.AddListenerKeyDown(KeyCode.T, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.O, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.P, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.A, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.S, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.M, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.R, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.W, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.E, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.F, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.C, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.D, OnKeys, gameObject);

				if (Share.IsDebug)
				{
					Share.Hotkeys.AddListenerKeyDown(KeyCode.G, OnKeys, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.H, OnKeys, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.J, OnKeys, gameObject);
										
					Share.Hotkeys.AddListenerKeyDown(KeyCode.K, Share.Graphics.Camera3D.StartRecordWeAttackZorgs, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.B, BattleLayerBase.SetUpCameraForDestroyHQVideo, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.N, Share.Graphics.Camera3D.StartRecordDestroyHQ, gameObject);
				}

				// _entered is false until DoEnterActions runs, and OnReconnect resets it.
				if (_entered)
				{
					UpdateSpecialOfferButtonState();
				}

				if (_showTipsOnActivate)
				{
					ShowRobowaveTips();
				}

				UpdateShopButtonShineState();

				Share.Client.Clan.WarStatusChanged += OnClanWarStatusChanged;
			}
			else
			{
				// Stopping coroutines cancels any pending SpecialOfferPriceWaiter. The arrow type
				// is reset without marking visibility dirty, and the arrows are hidden directly
				// here outside the tutorial.
				_waitIntro = false;
				StopAllCoroutines();
				_noobArrow = NoobsArrowType.None;
				Share.Quests.QuestTaken -= QuestTaken;
				Share.Quests.QuestComplete -= QuestComplete;

				if (InTutorial)
				{
					Share.PrimaryScenes.QuestDialog.Active = false;
				}
				else
				{
					BattleTutorialArrow.SetActive(false);
					ShopTutorialArrow.SetActive(false);
					ShopTutorialArrow2.SetActive(false);
				}
				if (_rotatePrimers != null)
				{
					RemoveRotationPrimer();
				}
				Share.Hotkeys.RemoveAllForLayer(gameObject);

				Share.Client.Clan.WarStatusChanged -= OnClanWarStatusChanged;
			}
		}

		/// <summary>
		/// Set by DoEnterActions and reset by OnReconnect. It also lets ActiveChanged refresh the
		/// offer button only after the first entry.
		/// </summary>
		private bool _entered;

		/// <summary>
		/// In the editor or with no offer, clears the forced offer and hides the button. With an
		/// offer on an inactive layer it changes nothing. When prices are not loaded yet, it polls
		/// until they are before showing the button.
		/// </summary>
		public void UpdateSpecialOfferButtonState()
		{
			if (!Share.IsEditor && PaymentUtils.Offer().HasValue)
			{
				if (!Active)
				{
					return;
				}

				if (ShopScene.SpecialOfferPriceAvailable())
				{
					ShowSpecialOfferButton();
				}
				else
				{
					StartCoroutine(SpecialOfferPriceWaiter(ShowSpecialOfferButton));
				}
			}
			else
			{
				ForceShowOffer = false;
				HideSpecialOffer();
			}
		}

		public void UpdateShopButtonShineState()
		{
			int cat;
			// The out parameter is unused. Only whether a highlight category exists matters, and
			// the shine is also suppressed while a new building is selected.
			ShopShine.SetActive(!((HomeScene) Scene).SelectedNewBuilding() && ShopScene.HighlightCategory(out cat) != null);
		}

		public void HideSpecialOffer()
		{
			SpecialOffer.Hide();
		}

		public void OnClickTutorialTap()
		{
			Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest(), true);
		}


		/// <summary>
		/// Shows the button only when the offer's end time is later than City.Now.
		/// UpdateSpecialOfferButtonState is handed to the button as its callback.
		/// </summary>
		private void ShowSpecialOfferButton()
		{
			if (!CanShowSpecialOffer)
				return;

			var offer = PaymentUtils.Offer();
			if (offer != null)
			{
				var endTime = PaymentUtils.OfferEndTime();
				if (endTime > Share.City.Now)
				{
					SpecialOffer.Set(endTime, offer.Value, UpdateSpecialOfferButtonState);
					SpecialOffer.Show();
				}
			}
		}

		public void OnSpecialOfferClicked()
		{
			OpenSpecialOffer();
		}

		public void OnRoboWaves()
		{
			RoboWaves.OnClick();
			if (!RoboWaves.Opened)
				ClearNoobsArrow();
		}

		/// <summary>
		/// ForceShowOffer is cleared before opening, so each forced offer opens at most once.
		/// Without prices it retries itself through the waiter.
		/// </summary>
		private void OpenSpecialOffer()
		{
			if (ShopScene.SpecialOfferPriceAvailable())
			{
				ForceShowOffer = false;
				var offer = PaymentUtils.Offer();
				if (offer == null)
				{
					return;
				}

				Share.PrimaryScenes.ShowSpecialOfferScene(PaymentUtils.OfferEndTime(), offer.Value);
			}
			else
			{
				StartCoroutine(SpecialOfferPriceWaiter(OpenSpecialOffer));
			}
		}

		/// <summary>
		/// Stores the current local time under the same key CanForceOffer reads, starting its
		/// 3-hour window.
		/// </summary>
		private void OnSpecialOfferAppeared()
		{
			if (ForceShowOffer && Active && CanShowSpecialOffer)
			{
				PlayerPrefs.SetString("SpecialOfferShownTime", DateTime.Now.ToString());
				OpenSpecialOffer();
			}
		}

		/// <summary>
		/// Always waits at least 0.5 s, then polls every 0.5 s. If prices arrive at 1.2 s, the
		/// callback runs at 1.5 s. It ends early only through StopAllCoroutines.
		/// </summary>
		private IEnumerator SpecialOfferPriceWaiter(System.Action onComplete)
		{
			yield return new WaitForSeconds(0.5f);
			while (!ShopScene.SpecialOfferPriceAvailable())
			{
				yield return new WaitForSeconds(0.5f);
			}

			if (onComplete != null)
				onComplete();
		}

		/// <summary>
		/// During the tutorial, the quest's complete condition is cast to BuildCondition, and the
		/// shop opens on its first building. On the first quest the camera is first reset onto the
		/// HQ, and on mobile the auth panel is removed for good.
		/// </summary>
		public void OnShop()
		{
			if (InTutorial)
			{
				if (Platform.MobileWithEditor)
				{
					_canShowAuthPanel = false;
					DestroyPlatformButtonsPanel();
				}
				int tutorialQuest = QuestsUtils.TutorialQuest();
				var bc = (BuildCondition) Share.ConfigCity.Quest[tutorialQuest].CompleteCondition;
				if (QuestsUtils.TutorialFirstQuest())
				{
					Share.Graphics.Camera3D.StopAnimatorMove();
					Share.Graphics.ResetCamera();
					Share.Graphics.Camera3D.MoveFast(BelriNex.Model.User.BuildingsUtils.Hq(Share.User.City.Buildings).Position);
				}
				Share.PrimaryScenes.ShopScene.ShowTutorial(bc.Descriptions[0]);
			}
			else
			{
				Share.PrimaryScenes.ShopScene.ShowCategories();
			}
		}

		private void DestroyPlatformButtonsPanel()
		{
			if (_platformAuthPanel == null)
				return;
			Destroy(_platformAuthPanel.gameObject);
			_platformAuthPanel = null;
			_canShowAuthPanel = false;
		}

		/// <summary>
		/// Created only if at least one of the Google Play, Game Center or Facebook adapters is
		/// enabled, and parented to the quest dialog. With none enabled, _canShowAuthPanel turns
		/// false so no later call retries.
		/// </summary>
		private void CreatePlatformButtonsPanel()
		{
			if (_platformAuthPanel != null)
				return;
			var google = GooglePlayAdapter.Enabled;
			var apple = GameCenterAdapter.Enabled;
			var fb = FacebookAdapter.Enabled;
			var hasButtons = google || apple || fb;

			if (hasButtons)
			{
				var g = Instantiate(Share.PrefabLinks.UiLinks.GetPrefab("PlatformAuthButtons"));
				_platformAuthPanel = g.GetComponent<PlatformAuthButtonsPanel>();
				var sac = Share.PrimaryScenes.QuestDialog;
				g.transform.SetParent(sac.transform, false);
				_platformAuthPanel.Init(google, apple, fb,
					OnPlatformLogin);
			}
			else
			{
				_canShowAuthPanel = false;
			}
		}

		private void OnPlatformLogin(bool success)
		{
			if (success)
			{
				DestroyPlatformButtonsPanel();
			}
		}

		public void OnSettings()
		{
			Share.PrimaryScenes.ShowSettingsScene();
		}

		public void OnAchievements()
		{
			Share.PrimaryScenes.ShowAchievementsScene();
		}

		public void OnBaseEditor()
		{
			if (_onBaseEditor != null)
				_onBaseEditor();
		}

		public void OnGPlusAuthButtonClicked()
		{
		}

		/// <summary>
		/// The first press is stored in local data, and a visible reset arrow is hidden.
		/// </summary>
		public void OnResetCamera()
		{
			if (!_resetCameraClicked)
			{
				_resetCameraClicked = true;
				UserLocalData.Set(PrefKeys.ResetCameraClicked);
			}
			if (ResetCameraTutorialArrow.activeSelf)
			{
				ResetCameraTutorialArrow.SetActive(false);
				NeedUpdateVisibility();
			}

			if (CameraUtilsEx.NeedToResetZoom())
			{
				// A zoom reset keeps the current look point, converted to model space, or the HQ
				// position when there is no camera mover.
				var wp = Share.Graphics.CameraMover == null ? BelriNex.Model.User.BuildingsUtils.Hq(Share.City.Buildings).Position : View.View2Model(Share.Graphics.CameraMover.LookPos);
				CameraUtilsEx.ToDefault(wp);
			}
			else
			{
				CameraUtilsEx.ToDefault();
			}

			// Reported once per instance for players below HQ level 4, outside the tutorial.
			if (Share.User.HqLevel < 4 && !QuestsUtils.InTutorial() && !_normalizedCamera)
			{
				_normalizedCamera = true;
				StatisticUtils.Camera(false);
			}
		}

		/// <summary>
		/// Hides the battle arrow first, then tells the battle callback whether the active arrow
		/// was Pvp or Pve.
		/// </summary>
		public void OnBattle()
		{
			BattleTutorialArrow.SetActive(false);
			if (_onBattle != null)
				_onBattle(_noobArrow == NoobsArrowType.Pvp, _noobArrow == NoobsArrowType.Pve);
		}

		public void OnJournal()
		{
			Share.PrimaryScenes.ShowJournalScene();
		}

		public void OnRatings()
		{
			Share.PrimaryScenes.ShowRatings();
		}

		public void OnClanOverview()
		{
			Share.PrimaryScenes.ShowMyClan();
		}

		public void OnArmyOverview()
		{
			ShareUtils.Push(Share.PrimaryScenes.ArmyScene.Overview());
		}

		/// <summary>
		/// Resets the entered state and removes any rotation primer or reset arrow. It then
		/// refreshes user info, achievements and the shop badge.
		/// </summary>
		public void OnReconnect()
		{
			_entered = false;
			UpdatePlatformAuthPanelState();

			if (_rotatePrimers != null)
			{
				RemoveRotationPrimer();
				NeedUpdateVisibility();
			}

			if (ResetCameraTutorialArrow.activeSelf)
			{
				ResetCameraTutorialArrow.SetActive(false);
				NeedUpdateVisibility();
			}

			OnInfoUpdated();
			AchievementsBlock.OnReconnect();

			UpdateShopButtonNotifier();
		}

		/// <summary>
		/// Pairs with AddUserEvents and must receive the same user instance to detach its handlers.
		/// </summary>
		public void RemoveUserEvents(BelriNex.Model.User.User user)
		{
			if (user != null)
			{
				user.InfoUpdated -= OnInfoUpdated;
				user.Achievements.Complete -= AchievementsBlock.OnAchievementComplete;
			}
		}

		public void AddUserEvents(BelriNex.Model.User.User user)
		{
			if (user != null)
			{
				user.InfoUpdated += OnInfoUpdated;
				user.Achievements.Complete += AchievementsBlock.OnAchievementComplete;
			}
		}

		/// <summary>
		/// Mobile only. During the first tutorial quest, the panel is shown, hidden or created
		/// according to _canShowAuthPanel. After that quest it is destroyed and never shown again.
		/// </summary>
		private void UpdatePlatformAuthPanelState()
		{
			if (!Platform.MobileWithEditor)
				return;
			if (QuestsUtils.TutorialFirstQuest())
			{
				if (_platformAuthPanel != null)
				{
					_platformAuthPanel.gameObject.SetActive(_canShowAuthPanel);
				}
				else if (_canShowAuthPanel)
				{
					CreatePlatformButtonsPanel();
				}
			}
			else
			{
				_canShowAuthPanel = false;
				DestroyPlatformButtonsPanel();
			}
		}

		/// <summary>
		/// With usual false the badge is set to 0 without asking the shop. The indicator is looked
		/// up once and then cached.
		/// </summary>
		public void UpdateShopButtonNotifier(bool usual = true)
		{
			int buildingsAvailable = 0;
			if (usual)
			{
				buildingsAvailable = ShopScene.CountAvailableInCategory();
			}
			if (_buildingsAvailableIndicator == null)
			{
				_buildingsAvailableIndicator = ShopButtonNotifier.GetComponentInChildren<UnseenNotifierIndicator>();
			}
			_buildingsAvailableIndicator.SetCount(buildingsAvailable);
		}

		private void UpdateLeagueChanged()
		{
			if (_unseenLeagueChangedIndicator == null)
			{
				_unseenLeagueChangedIndicator = UnseenLeagueChanged.GetComponentInChildren<UnseenNotifierIndicator>();
			}
			// Shows a badge of 1 only for an unseen league change while the user has a league
			// other than 0.
			_unseenLeagueChangedIndicator.SetCount(Share.User.UnseenLeagueChange && Share.User.League != 0 ? 1 : 0);
		}

		void UpdateExperienceBar()
		{
			if (Share.User == null || Share.User.Experience == _currentExperience)
				return;
			_currentExperience = Share.User.Experience;
			// Bounds is indexed by level minus 1, with both indices clamped to the table's end.
			// With bounds [0,100,250,450], level 3 and 300 experience, the bar gets 50 of 200. At
			// the last level, both bounds are the same entry, giving a range of 0.
			var l0 = Levels.Bounds[Math.Min(Share.User.Level, Levels.Bounds.Length) - 1];
			var l1 = Levels.Bounds[Math.Min(Share.User.Level + 1, Levels.Bounds.Length) - 1];
			// The last argument is !Active.
			_experienceFiller.SetValues(_currentExperience - l0, l1 - l0, 0, !Active);
		}

		private void OnInfoUpdated()
		{
			User.SetUser(Share.Client.Auth.User);
			User.SetInteractableForUser(true);
			UpdateLeagueChanged();
			UpdateExperienceBar();
		}

		void OnClanWarStatusChanged(ClanWarStatus obj)
		{
			ClanWarsBlock.UpdateUnseen();
		}

		/// <summary>
		/// Ignores keys while inactive, in the tutorial, while a message box is open, or while
		/// Journal is hidden. Journal is visible exactly when LateUpdate last computed
		/// showElements. It returns true only for handled keys.
		/// </summary>
		private bool OnKeys(KeyCode key)
		{
			if (!Active || InTutorial || !Journal.activeSelf || MessageBoxLayer.Instantiate().Active)
				return false;
			switch (key)
			{
				case KeyCode.T:
					OnRatings();
					break;
				case KeyCode.O:
					OnSettings();
					break;
				case KeyCode.P:
					User.OnUserLabelClick();
					break;
				case KeyCode.A:
					OnAchievements();
					break;

				case KeyCode.S:
					OnShop();
					break;
				case KeyCode.M:
					OnJournal();
					break;
				case KeyCode.R:
					OnResetCamera();
					break;
				case KeyCode.W:
					OnBattle();
					break;
				case KeyCode.E:
					if (BaseEditorButton != null && BaseEditorButton.activeInHierarchy)
					{
						OnBaseEditor();
					}
					break;
				case KeyCode.F:
					OnArmyOverview();
					break;
				case KeyCode.C:
					OnClanOverview();
					break;
				case KeyCode.D:
					((HomeScene) Scene).MyClanRequestTroops();
					break;
				//debug
				case KeyCode.G:
					UnityEngine.Debug.LogFormat("rotation delta {0}", CameraUtilsEx.DeltaRotationAbs(10000));
					UnityEngine.Debug.LogFormat("tilt delta {0}", CameraUtilsEx.DeltaTiltAbs(10000));
					UnityEngine.Debug.LogFormat("zoom delta {0}", CameraUtilsEx.DeltaZoom(10000));
					break;

				case KeyCode.H:
					GetResourcesLayer.Show(LangUtils.Lang("GetResources.SamsungWelcomeQuest"), new BelriNex.Model.Types.Resources{Gems = 30});
					break;

				case KeyCode.J:
					BattleLayerBase.RunZorgArmyForVideo();
					break;

				default:
					UnityEngine.Debug.LogWarning(
						String.Format("[HomeSceneLayer] Unknown key={0}", key));
					return false;
			}

			return true;
		}


		/// <summary>
		/// The server value is used only when it is a boxed long; otherwise the default applies. A
		/// running countdown longer than the new limit is shortened to it.
		/// </summary>
		public void UpdateIdleLimit()
		{
			var limit = Share.Client.ClientSettings("TipArrowPause");
			if (limit != null && limit is long)
			{
				_idleLimit = (long)limit;
			}
			else
			{
				_idleLimit = IdleLimit;
			}

			if (_noobsArrowIdleTime > _idleLimit)
			{
				_noobsArrowIdleTime = _idleLimit;
			}
		}

		public void ShowRobowaveTips()
		{
			if (RoboWaves.gameObject.activeSelf)
			{
				RoboWaves.ShowSmallTip();
				_showTipsOnActivate = false;
			}
		}

		private bool _rotatedCamera;
		private bool _normalizedCamera;
		private bool _resetCameraClicked;
		private bool _autoArrowEnabled;
		private bool _waitIntro;
		private const string SpecialOfferShownTimeKey = "SpecialOfferShownTime";

		/// <summary>
		/// _showTipsOnActivate becomes true only on the first entry since the last reconnect, so
		/// robowave tips show once per session.
		/// </summary>
		public void DoEnterActions()
		{
			bool wasEntered = _entered;
			_entered = true;

			if (PaymentUtils.Offer().HasValue && CanForceOffer())
			{
				ForceShowOffer = true;
			}

			_showTipsOnActivate = !wasEntered;
			UpdateSpecialOfferButtonState();
		}

		/// <summary>
		/// A missing or unparsable time makes TryParse leave DateTime.MinValue, so the result is
		/// true. Otherwise at least 3 hours must have passed: shown at 10:00, the check is false at
		/// 12:59 and true at 13:00.
		/// </summary>
		private bool CanForceOffer()
		{
			var timeString = PlayerPrefs.GetString(SpecialOfferShownTimeKey, null);
			DateTime time;
			DateTime.TryParse(timeString, out time);

			return (DateTime.Now - time).TotalHours >= 3;
		}

		public void ClearTipHandCounter()
		{
			AchievementsBlock.ClearHand();
		}

		/// <summary>
		/// Arms a 13-second battle arrow directly, without touching the idle countdown.
		/// </summary>
		public void ShowBattleNoobArrow()
		{
			_noobArrow = NoobsArrowType.Battle;
			_noobsArrowEndTime = Time.realtimeSinceStartup + NoobsArrowDuration;
			NeedUpdateVisibility();
		}

		public void ShowFps()
		{
			_showFps = true;
		}
	}
}
