/*
 * Holds the action buttons shown for the selected city object and turns their clicks and the I, U
 * and Return keys into OnBuildingAction events. Awake indexes each button in _buttons by its
 * BuildingActionType value. A refresh runs as StartFullUpdate, then ShowAction calls that set bits
 * in _enabledActionsMask, then DoneFullUpdate, which hides each button left unmarked. Update
 * refreshes live costs and the collect state once a second. LateUpdate slides the panel in or out
 * when the first button appears or the last one disappears.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class SelectionLayer : UiLayerBase
	{
		public Animator ButtonsAnimator;
		/// <summary>
		/// The last requested panel state is kept so that RunAnimator can reapply it when the layer
		/// becomes active again.
		/// </summary>
		private bool _lastAnimatorShow;

		public TMPro.TextMeshProUGUI TitleText;

		public SelectionButtonScript InfoButton;
		public SelectionButtonScript TalkButton;
		public SelectionButtonScript SelectLineButton;
		public SelectionButtonScript RotateButton;
		public SelectionButtonScript RotateLineButton;
		public SelectionButtonScript CancelButton;
		public SelectionButtonScript BuildButton;
		public SelectionButtonScript UpgradeButton;
		public SelectionButtonScript DowngradeButton;
		public SelectionButtonScript ImmediateButton;
		public SelectionButtonScript ProduceButton;
		public SelectionButtonScript ResearchButton;
		public SelectionButtonScript CollectButton;
		public SelectionButtonScript RemoveObstacle;
		public SelectionButtonScript RemoveFlyingObstacle;
		public SelectionButtonScript BoostButton;
		public SelectionButtonScript BoostAllButton;
		public SelectionButtonScript GotoPveButton;
		public SelectionButtonScript ReloadButton;
		public SelectionButtonScript ReloadAllButton;
		public SelectionButtonScript MyClanButton;
		public SelectionButtonScript RequestTroopsButton;
		public SelectionButtonScript XBowModeButton;

		private SelectionButtonScript[] _buttons;

		/// <summary>
		/// Both functions are polled by Update while the Immediate and Collect buttons are shown;
		/// ShowImmediate and ShowCollect set them, and StartFullUpdate and HideAllActions clear
		/// them.
		/// </summary>
		private Func<int> _immediateCostFunc;
		private Func<bool> _canCollectFunc;

		/// <summary>
		/// MinValue makes the first Update refresh at once.
		/// </summary>
		private DateTime _lastUpdate = DateTime.MinValue;
		private bool _previousHasActions;
		/// <summary>
		/// One bit is set for each BuildingActionType value shown during a full update, so action
		/// values must stay below 64.
		/// </summary>
		private long _enabledActionsMask;

		public event BuildingAction OnBuildingAction;

		protected override bool HaveCloseAnimation
		{
			get
			{
				return false;
			}
		}

		public string UpdateTitle(ICityObjectDescription description, int level, int amount = 1)
		{
			// A level of 0 or less drops the level part, and an amount of 1 or less drops the
			// count; for example, level 3 and amount 2 give the name, then the LevelShort text and
			// 3 in brackets, then x2.
			string result = description != null
				? $"{description.DisplayName()}{(level <= 0 ? string.Empty : $" ({"LevelShort".Lang()} {level})")}{(amount <= 1 ? string.Empty : $" x{amount}")}"
				: string.Empty;

			TitleText.text = result;
			return result;
		}

		public string UpdateTitle(ObstacleDescription obstacleDescription)
		{
			string result = obstacleDescription != null ? obstacleDescription.DisplayName() : string.Empty;
			TitleText.text = result;

			return result;
		}

		public bool HasActions()
		{
			for (var i = 0; i < _buttons.Length; i++)
			{
				var button = _buttons[i];
				// Only activeSelf is checked, so a button under a hidden parent still counts.
				if (button != null && button.gameObject.activeSelf)
				{
					return true;
				}
			}

			return false;
		}

		public void HideAllActions()
		{
			TitleText.text = string.Empty;
			_immediateCostFunc = null;
			_canCollectFunc = null;

			foreach (var action in _buttons)
			{
				if (action != null && action.gameObject.activeSelf)
				{
					action.gameObject.SetActive(false);
				}
			}
		}

		public SelectionButtonScript ShowAction(BuildingActionType action, Sprite icon = null)
		{
			// Setting the bit keeps the button through DoneFullUpdate; call this only after Awake
			// has filled _buttons.
			_enabledActionsMask |= (1L << (int) action);
			var script = _buttons[(int) action];
			if (!script.gameObject.activeSelf)
			{
				script.gameObject.SetActive(true);
			}

			if (icon != null)
			{
				script.Icon.sprite = icon;
			}

			return script;
		}

		public SelectionButtonScript ShowAction(BuildingActionType action, Cost cost, Sprite icon = null)
		{
			var actionScript = ShowAction(action, icon);
			actionScript.Cost.Set(cost);

			return actionScript;
		}

		public SelectionButtonScript ShowRemoveObstacle(Cost cost, string text = null, Sprite icon = null)
		{
			if (icon == null)
			{
				icon = Share.PrefabLinks.UiLinks.Sprites.ActionRemoveObstacle;
			}

			var actionScript = ShowAction(BuildingActionType.RemoveObstacle, cost, icon);
			actionScript.Label.text = text ?? Lang.Instance["Selection.Remove"];

			return actionScript;
		}

		public void ShowUpgradeOrRepair(Cost cost, Building bld)
		{
			var buttonScript = ShowAction(BuildingActionType.Upgrade, cost);
			buttonScript.Label.text =
				Lang.Instance[bld != null && bld.Level == 0 ? "Selection.Repair" : "Selection.Upgrade"];

			var home = Share.PrimaryScenes.HomeScene;
			// The tutorial arrow shows when the tutorial wants this building's upgrade
			// highlighted, or when the building is the home scene's hint building and the hint is
			// not about producing army.
			buttonScript.TutorialArrow.SetActive((QuestsUtils.InTutorial() &&
												  QuestsUtils.TutorialNeedUpgradeHighlight(bld)) ||
												 (bld != null && home.HintBuilding == bld && !home.IsHintProduceArmy));
		}

		public void ShowImmediate(Func<int> immediateFunc)
		{
			var buttonScript = ShowAction(BuildingActionType.Immediate);
			_immediateCostFunc = immediateFunc;
			// The cost function is called once here for the first value, and Update calls it again
			// each second while the button is shown.
			buttonScript.Cost.Set(ResourceId.Gems, immediateFunc());
			buttonScript.TutorialArrow.SetActive(QuestsUtils.InTutorial());
		}

		public void ShowCollect(Sprite icon, Func<bool> canCollectFunc)
		{
			var buttonScript = ShowAction(BuildingActionType.Collect, icon);
			_canCollectFunc = canCollectFunc;
			buttonScript.SetEnabled(_canCollectFunc());
		}

		public void ShowRequest(int cost, DateTime end)
		{
			ShowAction(BuildingActionType.RequestTroops).SetRequest(cost, end);
		}

		public void ShowBoosted(DateTime end)
		{
			ShowAction(BuildingActionType.Boost).SetBoosted(end);
		}

		public void ShowBoost(TimeSpan time, int cost)
		{
			ShowAction(BuildingActionType.Boost).SetButton(time, cost);
		}

		public void StartFullUpdate()
		{
			// Starts a refresh cycle by emptying the mask, so that DoneFullUpdate hides each
			// button not shown again before it runs.
			_enabledActionsMask = 0;
			_immediateCostFunc = null;
			_canCollectFunc = null;
		}

		public void DoneFullUpdate()
		{
			// Buttons whose bit is clear are hidden; if only Info and Upgrade were shown since
			// StartFullUpdate, a Collect button still active from the previous selection is hidden
			// here.
			foreach (var action in EnumUtils.Values<BuildingActionType>())
			{
				if ((_enabledActionsMask & (1L << (int) action)) == 0)
				{
					var button = _buttons[(int) action];
					if (button != null && button.gameObject.activeSelf)
					{
						button.gameObject.SetActive(false);
					}
				}
			}
		}

		protected void Update()
		{
			// Runs at most once per second of UTC wall time, not once per frame.
			if (DateTime.UtcNow - _lastUpdate > TimeSpan.FromSeconds(1))
			{
				if (ImmediateButton.gameObject.activeSelf)
				{
					_buttons[(int) BuildingActionType.Immediate].Cost.SetAmount(_immediateCostFunc());
				}

				if (CollectButton.gameObject.activeSelf)
				{
					_buttons[(int) BuildingActionType.Collect].SetEnabled(_canCollectFunc());
				}

				if (RequestTroopsButton.gameObject.activeSelf)
				{
					var cost = Share.City.Weapons.ImmediateRequestHelpCost();
					// A cost of zero leaves the shown amount unchanged.
					if (cost.Value > 0)
					{
						_buttons[(int) BuildingActionType.RequestTroops].Cost.SetAmount(cost.Value);
					}
				}

				// Every active button that has a Cost rechecks it.
				for (var i = 0; i < _buttons.Length; i++)
				{
					if (_buttons[i] != null && _buttons[i].gameObject.activeSelf)
					{
						_buttons[i].CheckCost();
					}
				}

				_lastUpdate = DateTime.UtcNow;
			}
		}

		protected void LateUpdate()
		{
			var hasActions = HasActions();

			// The check is edge-triggered, so the animator parameter is set only when the panel
			// gains its first button or loses its last one.
			if (hasActions && !_previousHasActions)
			{
				Appear();
			}

			if (!hasActions && _previousHasActions)
			{
				Disappear();
			}

			_previousHasActions = hasActions;
		}

		protected void Awake()
		{
			TitleText.text = string.Empty;
			// The array is sized from the enum so that any action value can index it; actions
			// without a button stay null, which the loops here check for.
			_buttons = new SelectionButtonScript[EnumUtils.MapSize<BuildingActionType>()];

			AddButton(BuildingActionType.Info, InfoButton);
			AddButton(BuildingActionType.Talk, TalkButton);
			AddButton(BuildingActionType.SelectLine, SelectLineButton);
			AddButton(BuildingActionType.Rotate, RotateButton);
			AddButton(BuildingActionType.RotateLine, RotateLineButton);
			AddButton(BuildingActionType.Cancel, CancelButton);
			AddButton(BuildingActionType.Build, BuildButton);
			AddButton(BuildingActionType.Upgrade, UpgradeButton);
			AddButton(BuildingActionType.Downgrade, DowngradeButton);
			AddButton(BuildingActionType.Immediate, ImmediateButton);
			AddButton(BuildingActionType.Produce, ProduceButton);
			AddButton(BuildingActionType.Research, ResearchButton);
			AddButton(BuildingActionType.Collect, CollectButton);
			AddButton(BuildingActionType.RemoveObstacle, RemoveObstacle);
			AddButton(BuildingActionType.RemoveFlyingObstacle, RemoveFlyingObstacle);
			AddButton(BuildingActionType.Boost, BoostButton);
			AddButton(BuildingActionType.BoostAll, BoostAllButton);
			AddButton(BuildingActionType.GotoPve, GotoPveButton);
			AddButton(BuildingActionType.Reload, ReloadButton);
			AddButton(BuildingActionType.ReloadAll, ReloadAllButton);
			AddButton(BuildingActionType.MyClan, MyClanButton);
			AddButton(BuildingActionType.RequestTroops, RequestTroopsButton);
			AddButton(BuildingActionType.XBowMode, XBowModeButton);
		}

		private void AddButton(BuildingActionType act, SelectionButtonScript btn)
		{
			if (btn == null)
			{
				Debug.LogErrorFormat("Button not assigned for {0}", act);
				return;
			}

			// The lambda captures act, so each button reports its own action, and each button
			// stays hidden until ShowAction.
			btn.Button.onClick.AddListener(() => OnButtonActionClick(act));
			_buttons[(int) act] = btn;
			btn.gameObject.SetActive(false);
		}

		private void OnButtonActionClick(BuildingActionType act)
		{
			if (OnBuildingAction != null)
			{
				OnBuildingAction(act);
			}
		}

		public void Appear()
		{
			_lastAnimatorShow = true;
			RunAnimator();
		}

		public void Disappear()
		{
			_lastAnimatorShow = false;
			RunAnimator();
		}

		protected override void ActiveChanged(bool value)
		{
			if (value)
			{
				// Reapplies the last Show state. The three hotkeys are registered against this
				// layer's gameObject, so RemoveAllForLayer drops them together when the layer
				// deactivates.
				RunAnimator();

				Share.Hotkeys.AddListenerKeyDown(KeyCode.I, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.U, OnKeys, gameObject);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnKeys, gameObject);
			}
			else
			{
				Share.Hotkeys.RemoveAllForLayer(gameObject);
			}
		}

		private bool DoActionIfEnabled(BuildingActionType action)
		{
			var butts = _buttons[(int) action];
			// A visible button consumes the key even when it is disabled; for Return, a visible
			// but disabled Build button stops the chain before Collect is tried.
			if (!butts.gameObject.activeSelf)
			{
				return false;
			}

			if (butts.Enabled)
			{
				OnButtonActionClick(action);
			}

			return true;
		}

		private bool OnKeys(KeyCode key)
		{
			switch (key)
			{
				case KeyCode.I:
					if (DoActionIfEnabled(BuildingActionType.Info))
					{
						return true;
					}

					break;

				case KeyCode.U:
					if (DoActionIfEnabled(BuildingActionType.Upgrade))
					{
						return true;
					}

					break;

				case KeyCode.Return:
					// Return tries the actions in this order and stops at the first visible
					// button.
					if (DoActionIfEnabled(BuildingActionType.Build) ||
						DoActionIfEnabled(BuildingActionType.Collect) ||
						DoActionIfEnabled(BuildingActionType.Produce) ||
						DoActionIfEnabled(BuildingActionType.Research) ||

						DoActionIfEnabled(BuildingActionType.GotoPve) ||
						DoActionIfEnabled(BuildingActionType.Immediate) ||
						DoActionIfEnabled(BuildingActionType.RemoveObstacle) ||
						DoActionIfEnabled(BuildingActionType.RemoveFlyingObstacle) ||
						DoActionIfEnabled(BuildingActionType.MyClan) ||
						DoActionIfEnabled(BuildingActionType.Upgrade)
					)
					{
						return true;
					}

					break;
				default:
					Debug.LogWarning("[SelectionLayer] Unknown key=" + key);
					break;
			}

			// Returns false when no matching button is visible, which reports the key as not
			// handled.
			return false;
		}

		private void RunAnimator()
		{
			ButtonsAnimator.SetBool("Show", _lastAnimatorShow);
		}
	}
}
