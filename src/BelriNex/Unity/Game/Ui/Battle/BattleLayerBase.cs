/*
 * Shared battle HUD. Init sets what is visible for the tutorial, robot-attack, PvE, war and rating
 * cases, starts the pre-fight countdown and builds one pooled weapon panel per battle weapon.
 * Update then polls the battle each frame: it redraws resources and damage only when they differ
 * from cached values, and it drives a tutorial hand that shows where to place units. FightMode,
 * BattleStopped and OnExitSceneStack mark phase changes: star textures are loaded and unloaded,
 * and on exit the pooled panels, extra slots, the hand and the tick speed-up are reset. Debug
 * hotkeys position the camera and toggle scene objects for recording.
 */
using System;
using Common;
using Unity.GameEngine;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using static global::BelriNex.Model.User.Buildings;
using BelriNex.Unity.Game.Components;
using Unity.Localization;
using Unity.Utils;
using Unity.Utils.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle {
	public class BattleLayerBase : global::Unity.GameEngine.UiLayerBase {
		public TextMeshProUGUI TimeLeftTitle;
		public TimeLeftScript TimeLeft;
		public GameObject TimeLeftBlock;
		public GameObject RatingBlock;
		public GameObject ClanWarPointsBlock;
		public GameObject DefeatRatingLabel;
		public GameObject DefeatRatingBlock;
		public GameObject WeaponsBlock;
		public Transform ContentPanel;
		public Transform[] WeaponSlots;
		public GameObject EmptySlotPrefab;
		public ToggleGroup WeaponsToggleGroup;
		public GameObject FastButton;
		public ResourceAmount RewardGold;
		public ResourceAmount RewardSteam;
		public UserLabelScript Victim;
		public GameObject EndBattleButton;
		public GameObject OverallDamage;
		public GameObject ResetCamera;
		public TextMeshProUGUI DamageValue;

		public TextMeshProUGUI LevelName;

		public GameObject TutorialText1;
		public GameObject TutorialText2;
		public GameObject TutorialHolddownText;
		public BattleStars BattleStars;

		public event UnityAction EndBattle;

		protected BelriNex.Model.Battle.Battle Battle;
		BelriNex.Model.Types.Resources _lastResources;
		int _lastDamage;

		bool _inTutorial;
		int _inTutorialHand;
		GameObject _tutorialHand;
		bool _waitForHideTutorialHand;
		bool _handComplete;

		/// <summary>
		/// Write-only switch for the hand and its texts. Text 1 belongs to tutorial battle level 1;
		/// text 2 and the hold-down hint belong to level 2.
		/// </summary>
		bool TutorialHandActive {
			set {
				if (_tutorialHand != null) _tutorialHand.SetActive(value);
				if (TutorialText1 != null) TutorialText1.SetActive(value && _inTutorialHand == 1);
				if (TutorialText2 != null) TutorialText2.SetActive(value && _inTutorialHand == 2);
				if (TutorialHolddownText != null) TutorialHolddownText.SetActive(value && _inTutorialHand == 2);
			}
		}

		/// <summary>
		/// Both checks count the object list at index 2, which this class treats as the attacking
		/// units.
		/// </summary>
		bool NoAttakers => Battle.Objs.Objs[2].Count == 0;

		bool AttackersCountEqualOrGreater(int count) => Battle.Objs.Objs[2].Count >= count;

		public virtual void Init(BelriNex.Model.Battle.Battle battle, CampaignLevel pveLevel = null) {
			Battle = battle;
			_inTutorial = QuestsUtils.InTutorial();
			// Zero means no tutorial hand; any other value is the tutorial battle level, which
			// selects the prefab, the cell and the texts.
			_inTutorialHand = !_inTutorial ? 0 : QuestsUtils.TutorialBattleLevel();
			if (TimeLeftBlock != null) TimeLeftBlock.SetActive(!_inTutorial);
			if (EndBattleButton != null) EndBattleButton.SetActive(!_inTutorial);
			if (TutorialText1 != null) TutorialText1.SetActive(QuestsUtils.TutorialBattleLevel() == 1);
			if (TutorialText2 != null) TutorialText2.SetActive(QuestsUtils.TutorialBattleLevel() == 2);
			var inRobotsAttack = QuestsUtils.IsRobotsAttackUs();
			if (WeaponsBlock != null) WeaponsBlock.SetActive(!inRobotsAttack);
			if (RewardGold != null) RewardGold.gameObject.SetActive(!inRobotsAttack);
			if (RewardSteam != null) RewardSteam.gameObject.SetActive(!inRobotsAttack);
			if (RatingBlock != null) RatingBlock.SetActive(!_inTutorial && !battle.Pve && !battle.War);
			if (ClanWarPointsBlock != null) ClanWarPointsBlock.SetActive(!_inTutorial && battle.War);
			if (DefeatRatingLabel != null) DefeatRatingLabel.SetActive(!_inTutorial && !battle.Pve && !battle.War);
			if (DefeatRatingBlock != null) DefeatRatingBlock.SetActive(!_inTutorial && !battle.Pve && !battle.War);
			if (LevelName != null) LevelName.gameObject.SetActive(false);

			if (battle != null) {
				if (battle.Mode == BattleMode.Battle) {
					if (!_inTutorial && !battle.Pve && !battle.War) {
						if (TimeLeftBlock != null) TimeLeftBlock.SetActive(true);
						TimeLeftTitle.text = LangUtils.Lang("Battle.StartsIn");
						// Countdown before the fight: 30 s, or 120 s for revenge. It turns red
						// from 10 s, shows big digits for the last 3, then calls StartFight on the
						// battle scene.
						TimeLeft.InitTime(TimeSpan.FromSeconds(!battle.Attacker.Revenge ? 30 : 120)).GoDown().RedSeconds(10).LastSecondsBig(3).ActionOnZero(((BattleScene)Scene).StartFight);
					} else {
						if (TimeLeftBlock != null) TimeLeftBlock.SetActive(false);
					}
				}
				// Unit buttons are selectable only in Battle mode; other modes get display-only
				// panels.
				CreateWeaponButtons(battle.Mode == BattleMode.Battle);
				if (!battle.Pve) Victim.SetUser(battle.Defender.Id);
				Victim.gameObject.SetActive(!_inTutorial && !battle.Pve);
				if (!_inTutorial && battle.Pve && pveLevel != null && LevelName != null) {
					LevelName.gameObject.SetActive(true);
					LevelName.text = ShareUtils.DisplayName(pveLevel);
				}
			}
			OverallDamage.SetActive(false);
			DrawResources();
			DrawDamage();
		}

		public override void OnSceneActivated() {
		}

		protected override void ActiveChanged(bool value) {
			base.ActiveChanged(value);
			// Hotkeys are bound to this layer's object while the layer is active, and all of them
			// are dropped when it deactivates.
			if (value) {
				Share.Hotkeys.AddListenerKeyDown(KeyCode.R, OnResetCamera, gameObject);
				if (Share.IsDebug) {
					Share.Hotkeys.AddListenerKeyDown(KeyCode.G, RunCameraForPveAttack, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.H, RunCameraForZorgVideo, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.J, RunZorgArmyForVideo, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.K, Share.Graphics.Camera3D.StartRecordWeAttackZorgs, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.B, SetUpCameraForDestroyHQVideo, gameObject);
					Share.Hotkeys.AddListenerKeyDown(KeyCode.N, Share.Graphics.Camera3D.StartRecordDestroyHQ, gameObject);
				}
			} else {
				Share.Hotkeys.RemoveAllForLayer(gameObject);
			}
		}

		/// <summary>
		/// Fixed camera pose used by the debug B key.
		/// </summary>
		static Vector3 _cameraPositionForDestroyHQ = new Vector3(41.06862f, 24.80943f, -1.387202f);
		static Quaternion _cameraRotationForDestroyHQ = Quaternion.Euler(43.2007f, -40.2994f, 0);

		public static void SetUpCameraForDestroyHQVideo() {
			Share.Graphics.Camera3D.CameraRaw.transform.position = _cameraPositionForDestroyHQ;
			Share.Graphics.Camera3D.CameraRaw.transform.rotation = _cameraRotationForDestroyHQ;
		}

		public void RunCameraForPveAttack() {
			Share.Graphics.Camera3D.StartRecordCityGradesMove(View.Model2View(Battle.Defender.Buildings.Hq(Battle.Config).Position));
		}

		static Vector3 _cameraPositionForVideo = new Vector3(19.6f, 20.65648f, 3.7f);
		static Quaternion _cameraRotationForVideo = Quaternion.Euler(70.84f, 33.7668f, 0);
		public static void SetCameraForZorgVideo() {
			Share.Graphics.Camera3D.CameraRaw.transform.position = _cameraPositionForVideo;
			Share.Graphics.Camera3D.CameraRaw.transform.rotation = _cameraRotationForVideo;
		}

		public static void RunCameraForZorgVideo() {
			var mover = Camera.main.gameObject.GetComponent<MoveBySpeed>();
			if (mover != null) {
				// Each press flips the camera mover on or off; shaking is disabled while the mover
				// runs.
				mover.enabled = !mover.enabled;
				Share.Graphics.Camera3D.DisableShaking = mover.enabled;
			}
		}

		public static void RunZorgArmyForVideo() {
			GameObject zorgs = GameObject.Find("Zorgs");
			bool zorgsEnabled = false;
			if (zorgs != null) {
				Transform tr = zorgs.transform.GetChild(0);
				if (tr != null) {
					tr.gameObject.SetActive(!tr.gameObject.activeSelf);
					zorgsEnabled = tr.gameObject.activeSelf;
				}
			}
			var mover = Camera.main.gameObject.GetComponent<MoveBySpeed>();
			if (mover != null) {
				// The mover follows the state of the first Zorgs child, so the camera moves only
				// while that child is shown.
				mover.enabled = zorgsEnabled;
				Share.Graphics.Camera3D.DisableShaking = zorgsEnabled;
			}
		}

		public void OnResetCamera() {
			CameraUtilsEx.ToDefault();
		}

		public virtual void Update() {
			if (Battle != null) {
				// The hand appears only in tutorial battles and only in Battle mode. It is created
				// lazily on the first such frame.
				if (_inTutorialHand != 0 && Battle.Mode == BattleMode.Battle) {
					if (_tutorialHand == null) {
						_tutorialHand = CreateTutorialHand(_inTutorialHand);
						_tutorialHand.GetComponent<UnitSpawnPrimerScript>().Set(() => {
							// The primer's completion counts only once _waitForHideTutorialHand is
							// set, that is, after enough attackers have been placed.
							if (_waitForHideTutorialHand) _handComplete = true;
						});
					}
					bool noAttakers = NoAttakers;
					// The hand is shown while the field has no attackers or while its cycle has
					// not completed. With no attackers the state resets. Otherwise level 2 waits
					// for 6 attackers and level 1 for 2, and after that the next primer completion
					// can hide the hand.
					bool needSetActive = noAttakers || !_handComplete;
					if (noAttakers) {
						_handComplete = false;
						_waitForHideTutorialHand = false;
					} else if (!_handComplete && !_waitForHideTutorialHand) {
						if (AttackersCountEqualOrGreater(_inTutorialHand == 2 ? 6 : 2)) _waitForHideTutorialHand = true;
					}
					TutorialHandActive = needSetActive;
					if (needSetActive && _inTutorialHand == 2 && _tutorialHand != null && TutorialHolddownText != null) {
						// The hold-down hint follows the hand in screen space every frame.
						TutorialHolddownText.transform.position = Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(_tutorialHand.transform.position);
					}
				}
				// Change detection: the resources and damage are redrawn only when the remaining
				// loot or the damage differs from what was last drawn.
				if (Battle.AvailableResources - Battle.Summary.Resources != _lastResources) {
					DrawResources();
				}
				if (Battle.Summary.Damage != _lastDamage) {
					DrawDamage();
				}
			}
			ResetCamera.SetActive(CameraUtilsEx.RotatedAndNotTutorial);
		}

		public void DrawDamage() {
			if (Battle == null) {
				BattleStars.Reset();
				DamageValue.text = "0%";
				return;
			}
			// Caching the value stops Update from redrawing until the damage changes.
			_lastDamage = Battle.Summary.Damage;
			BattleStars.ShowStars(Battle.Summary.Stars);
			DamageValue.text = string.Format("{0}%", Battle.Summary.Damage);
		}

		public void BattleStopped() {
			BattleStars.UnloadStarsTextures();
			if (_inTutorialHand != 0) {
                // Marks the hand done so it stops showing while attackers remain.
                _handComplete = true;
				TutorialHandActive = false;
			}
		}

		public virtual void FightMode() {
			BattleStars.LoadStarsTextures();
			OverallDamage.SetActive(!QuestsUtils.IsRobotsAttackUs());
		}

		public virtual void OnEndBattle() {
			EndBattle?.Invoke();
		}

		public void OnFastDown() {
			// Holding the fast button runs the tick at 8x; releasing it restores normal speed.
			Share.Tick.SpeedUp = 8;
		}

		public void OnFastUp() {
			Share.Tick.SpeedUp = 1;
		}

		void CreateWeaponButtons(bool activeUnitButtons) {
			if (ContentPanel == null) return;
			ClearWeaponsPanel();
			WeaponPanelScript firstScript = null;
			var wlength = Battle.Weapons.Length;
			for (int i = 0; i < wlength; i++) {
				// Panels come from the UI pool, and ClearWeaponsPanel returns them there.
				var obj = Share.Pools.UiPool.GetFromPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, wlength - i);
				WeaponPanelScript script = obj.GetComponent<WeaponPanelScript>();
				script.SetFromBattleWeapon(Battle.Weapons[i]);
				if (activeUnitButtons) {
					script.InitToggle(WeaponsToggleGroup, OnUnitButton).SetCountOnCenter();
					if (i == 0) firstScript = script;
				}
				// The first WeaponSlots.Length weapons use the fixed slots. Each further weapon
				// gets a new EmptySlotPrefab instance under ContentPanel, which ClearWeaponsPanel
				// later destroys.
				if (i < WeaponSlots.Length) {
					script.gameObject.transform.SetParent(WeaponSlots[i], false);
				} else {
					var emptySlot = Instantiate(EmptySlotPrefab).transform;
					emptySlot.SetParent(ContentPanel, false);
					script.gameObject.transform.SetParent(emptySlot, false);
				}
				// Stretches the panel over its slot with zero offsets.
				RectTransform rt = script.gameObject.RectTransform();
				rt.pivot = new Vector2(0.5f, 0.2f);
				rt.anchorMax = new Vector2(1f, 1f);
				rt.anchorMin = new Vector2(0f, 0f);
				rt.offsetMax = Vector2.zero;
				rt.offsetMin = Vector2.zero;
			}
			ContentPanel.GetComponent<HorizontalLayoutWithAspect>().CountedChildren = wlength;
			// The first toggle is turned on only after all panels are built, so weapon 0 starts
			// selected.
			if (firstScript != null) firstScript.Toggle.isOn = true;
		}

		void ClearWeaponsPanel() {
			if (ContentPanel == null) return;
			for (int i = 0; i < ContentPanel.childCount; i++) {
				var child = ContentPanel.GetChild(i);
				// Each slot holds its weapon panel as its first child, and slots at index
				// WeaponSlots.Length and above are the extra instantiated ones. Destroy is
				// deferred to the end of the frame, so childCount stays stable during this loop.
				var childObj = child.childCount <= 0 ? null : child.GetChild(0).gameObject;
				if (childObj != null) Share.Pools.UiPool.ReturnToPool(childObj, true);
				if (i >= WeaponSlots.Length) Destroy(child.gameObject);
			}
		}

		protected override void OnExitSceneStack() {
			base.OnExitSceneStack();
			ClearWeaponsPanel();
			ClearTutorialHand();
			// Resets any held speed-up so it does not carry over past this layer.
			Share.Tick.SpeedUp = 1;
		}

		protected virtual void OnUnitButton(int index) {
		}

		internal void UpdateUnitCounts() {
			if (ContentPanel == null) return;
			for (int i = 0; i < Battle.Weapons.Length; i++) {
				// Weapon i is looked up as the first child of ContentPanel's child i, which
				// matches the order CreateWeaponButtons builds.
				WeaponPanelScript script = ContentPanel.GetChild(i).GetChild(0).GetComponent<WeaponPanelScript>();
				script.SetCount(Battle.Weapons[i].Count);
				// A count of zero greys the panel out, and nothing here makes it active again.
				if (Battle.Weapons[i].Count == 0) {
					script.SetState(WeaponPanelState.Inactive);
				}
			}
		}

		protected virtual void DrawResources() {
			if (Battle == null) {
				RewardGold.SetAmount(0);
				RewardSteam.SetAmount(0);
				return;
			}
			// Shows the loot still available: 1000 gold available with 300 in the summary displays
			// 700. The value is cached for Update's comparison.
			_lastResources = Battle.AvailableResources - Battle.Summary.Resources;
			RewardGold.SetAmount((int)_lastResources.Gold);
			RewardSteam.SetAmount((int)_lastResources.Steam);
		}

		GameObject CreateTutorialHand(int tutorialId) {
			var prefab = tutorialId != 2 ? Share.PrefabLinks.UnitLinks.TutorialUnitSpawnPrefab : Share.PrefabLinks.UnitLinks.TutorialUnitMultySpawnPrefab;
			// Tutorial level N uses hand cell N-1, so level 1 reads index 0; level 2 also gets the
			// multi-spawn prefab.
			var cell = ConfigTutorial.TutorialBattleHand[tutorialId - 1];
			var go = Instantiate(prefab, View.Model2View(cell), Quaternion.AngleAxis(-45, Vector3.up));
			go.transform.SetParent(Scene.Root.transform);
			return go;
		}

		void ClearTutorialHand() {
			if (_tutorialHand != null) {
				// The primer callback is cleared before the hand is destroyed, so it no longer
				// touches this layer's flags.
				_tutorialHand.GetComponent<UnitSpawnPrimerScript>().Set(null);
				Destroy(_tutorialHand);
				_tutorialHand = null;
			}
		}
	}
}
