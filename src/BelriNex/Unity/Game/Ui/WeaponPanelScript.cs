/*
 * Drives one weapon tile in the UI: the icon, count and level labels, cost, requirement text,
 * checkbox, the minus/remove/info controls, and either a toggle or a press-and-hold button for
 * input. Callers reuse a panel by calling Reset, or a Set* method that starts with Reset, and then
 * chain the fluent methods, each of which returns the same panel. Input arrives through OnToggle,
 * OnButton, OnHoldButton, OnReleaseButton and OnInfo, which pass the panel's Index to whichever
 * callback was last registered. SetState switches materials and colors between the normal and the
 * sepia look. UpdateButtonBaseSprite picks the frame sprite from the weapon type, the clan flag
 * and the toggle state.
 */
using System;
using System.Diagnostics;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui
{
	public class  WeaponPanelScript : MonoBehaviour
	{
		public Image ButtonBase;
		public Image ButtonSeparator;
		public Image UnitIcon;
		public TextMeshProUGUI Count;
		public TextMeshProUGUI Level;
		public GameObject RequirementText;
		public GameObject LevelPanel;
		public Transform LevelParentWithPrice;
		public Transform LevelParentWithoutPrice;
		public GameObject Minus;
		public GameObject Remove;
		public Button Info;
		public PressAndHoldButton ThisButton;
		public ResourceAmount Cost;
		public GameObject CostBackground;
		public GameObject ExtendedClickArea;
		public AnimationCurve ClickAnimationCurve;
		public GameObject Checkbox;
		public GameObject Checkmark;

		/// <summary>
		/// Callbacks set by InitToggle or EnableButton, EnableInfo and EnablePressAndHold; Reset
		/// clears all four, so they must be registered again after every Reset.
		/// </summary>
		private Action<int> _action = null;
		private Action<int> _infoAction = null;
		private Action<int, int, int> _holdAction = null;
		private Action<int, int> _releaseAction = null;
		/// <summary>
		/// Set once the toggle listener is attached and never cleared by Reset, so the listener is
		/// added only once per panel; it also stops the click pulse from ever starting.
		/// </summary>
		private bool _toggleInited = false;
		private bool _clan = false;
		/// <summary>
		/// Time.time when the click pulse began; zero means no pulse is running.
		/// </summary>
		private float _clickStartTime;
		private WeaponPanelState _state;
		/// <summary>
		/// Last values written to the labels, -1 until the first SetCount or SetLevel so the first
		/// call always writes text; Reset does not clear them.
		/// </summary>
		private int _count = -1;
		private int _level = -1;
		public int Index
		{
			get;
			private set;
		}
		public WeaponType Type
		{
			get;
			private set;
		}
		public int DescriptionId
		{
			get;
			private set;
		}
		public WeaponPanelState State
		{
			get { return _state; }
		}
		/// <summary>
		/// Looked up on every access and null when the object has no Toggle component, which Reset
		/// and UpdateButtonBaseSprite allow but InitToggle does not.
		/// </summary>
		public Toggle Toggle
		{
			get
			{
				return gameObject.GetComponent<Toggle>();
			}
		}

		/// <summary>
		/// Length in seconds of the scale pulse played in Update.
		/// </summary>
		private const float ClickAnimationTime = 0.12f;

		/// <summary>
		/// Clears Index, DescriptionId, the clan flag, the state and every callback, and hides the
		/// optional parts, so a pooled panel keeps nothing from its last use; optional children are
		/// null-checked, but UnitIcon and ButtonBase must be assigned.
		/// </summary>
		public void Reset()
		{
			Index = -1;
			DescriptionId = -1;
			_clan = false;
			if (Count != null)
			{
				Count.gameObject.SetActive(false);
				Count.alignment = TextAlignmentOptions.MidlineLeft;
			}
			if (RequirementText != null)
			{
				RequirementText.SetActive(false);
			}
			if (LevelPanel != null)
			{
				LevelPanel.SetActive(false);
				var image = LevelPanel.GetComponent<Image>();
				image.color = ColorUtils.ColorNormal;
				image.material = null;
				if (LevelParentWithPrice != null && LevelParentWithoutPrice != null)
				{
					// Undoes the reparenting done by SetCost, only when both parent slots are
					// assigned.
					LevelPanel.transform.SetParent(LevelParentWithPrice);
				}
			}
			DisableExtendedClick();
			if (Minus != null)
			{
				DisableMinus();
			}
			if (Remove != null)
			{
				DisableRemove();
			}
			if (Info != null)
			{
				Info.gameObject.SetActive(false);
			}
			if (ThisButton != null)
			{
				// Hold mode starts off, and the button's hold and release events go to this
				// panel's handlers, which do nothing until EnablePressAndHold stores callbacks.
				DisablePressAndHold();
				ThisButton.Events(OnHoldButton, OnReleaseButton, TimeSpan.Zero, false);
				ThisButton.gameObject.SetActive(true);
				ThisButton.transition = Selectable.Transition.ColorTint;
			}
			if (Cost != null)
			{
				Cost.gameObject.SetActive(false);
				CostBackground.SetActive(false);
			}
			UnitIcon.color = ColorUtils.ColorNormal;
			UnitIcon.material = null;

			// SetState returns early only when asked for the current state, so resetting to
			// Undefined makes the next SetState apply in full.
			_state = WeaponPanelState.Undefined;
			var toggle = Toggle;
			if (toggle != null)
			{
				toggle.interactable = false;
				toggle.enabled = false;
				toggle.isOn = false;
			}
			ButtonBase.material = Share.PrefabLinks.TintOverlayMaterial;
			if (ButtonSeparator != null)
			{
				ButtonSeparator.material = ButtonBase.material;
			}
			// Restores the frame sprite and color for the current Type with the clan flag now
			// cleared.
			UpdateButtonBaseSprite(true);
			_action = null;
			_infoAction = null;
			_holdAction = null;
			_releaseAction = null;
			StopAnimationClick();
		}

		public WeaponPanelScript EnableExtendedClick()
		{
			if (ExtendedClickArea != null)
			{
				ExtendedClickArea.SetActive(true);
			}
			return this;
		}

		public WeaponPanelScript DisableExtendedClick()
		{
			if (ExtendedClickArea != null)
			{
				ExtendedClickArea.SetActive(false);
			}
			return this;
		}

		public WeaponPanelScript SetFromWeapon(Weapon u)
		{
			Reset();
			// showZero is true, so a count of zero is still shown as "x0".
			return SetSprite(u.Type, u.DescriptionId, u.Level).SetCount(u.Count, true).SetLevel(u.Level);
		}

		public WeaponPanelScript SetFromBattleWeapon(BattleWeapon u)
		{
			Reset();
			// Same as SetFromWeapon, plus the clan flag and the battle index that callbacks
			// receive.
			return SetSprite(u.Type, u.DescriptionId, u.Level).SetClan(u.Clan).SetIndex(u.Index).SetCount(u.Count, true).SetLevel(u.Level);
		}

		public WeaponPanelScript Set(WeaponType type, int descId, int level, bool showLevel)
		{
			Reset();
			SetSprite(type, descId, level);
			if (showLevel)
			{
				SetLevel(level);
			}
			return this;
		}

		public WeaponPanelScript SetSprite(WeaponType type, int descId, int level = 0)
		{
			// The icon is looked up by type, description id and level.
			UnitIcon.sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(type, descId, level);
			Type = type;
			DescriptionId = descId;
			// Type chooses between the unit and spell frame sprites, so the frame is redrawn after
			// Type is set.
			UpdateButtonBaseSprite(true);
			return this;
		}

		public WeaponPanelScript SetLevel(int level)
		{
			// The text is rewritten only when the level differs from the cached one; the badge is
			// shown either way.
			if (level != _level)
			{
				Level.text = level.ToString();
				_level = level;
			}
			LevelPanel.SetActive(true);
			return this;
		}

		public WeaponPanelScript SetCount(int cnt, bool showZero = false)
		{
			// A zero count is hidden unless showZero is set, and the text is rebuilt only on
			// change: SetCount(3) writes "x3", and a second SetCount(3) only shows the label
			// again.
			if (cnt != _count)
			{
				_count = cnt;
				if (cnt > 0 || showZero)
				{
					Count.text = "x" + cnt;
				}
			}
			Count.gameObject.SetActive((showZero || cnt > 0));
			return this;
		}

		public int GetCount()
		{
			return _count;
		}

		public int GetLevel()
		{
			return _level;
		}

		public WeaponPanelScript SetCountOnCenter()
		{
			Count.alignment = TextAlignmentOptions.Midline;
			return this;
		}

		/// <summary>
		/// Besides showing the cost, this moves LevelPanel under LevelParentWithoutPrice when both
		/// parent slots are assigned; Reset moves it back.
		/// </summary>
		public WeaponPanelScript SetCost(Cost cost)
		{
			Cost.Set(cost);
			Cost.gameObject.SetActive(true);
			CostBackground.SetActive(true);
			if (LevelParentWithPrice != null && LevelParentWithoutPrice != null)
			{
				LevelPanel.transform.SetParent(LevelParentWithoutPrice);
			}
			return this;
		}

		/// <summary>
		/// Switches the panel from button input to toggle input: the press-and-hold button is
		/// hidden, and turning the toggle on calls action with Index. For a TouchToggle, ClickMode
		/// is set to the opposite of touchMode.
		/// </summary>
		public WeaponPanelScript InitToggle(ToggleGroup group, Action<int> action, bool touchMode = true)
		{
			var toggle = Toggle;
			var tt = toggle as TouchToggle;
			if (tt != null) tt.ClickMode = !touchMode;
			toggle.group = group;
			// Keeps a pooled panel from stacking OnToggle listeners when it is initialised again.
			if (!_toggleInited)
			{
				toggle.onValueChanged.AddListener(OnToggle);
				_toggleInited = true;
			}
			toggle.interactable = true;
			toggle.enabled = true;
			_action = action;
			ThisButton.gameObject.SetActive(false);
			return this;
		}

		public WeaponPanelScript SetIndex(int index)
		{
			Index = index;
			return this;
		}

		public WeaponPanelScript SetDisabled()
		{
			SetState(WeaponPanelState.Anavailable);
			return this;
		}

		/// <summary>
		/// Does nothing when the state is unchanged. Inactive, Anavailable and HighPrice get the
		/// sepia material and a dimmed color; Active and InactiveFake get the normal materials
		/// back. Inactive, InactiveFake, Anavailable and HighPrice all mute the button sounds, and
		/// all but HighPrice also drop the color-tint transition.
		/// </summary>
		public void SetState(WeaponPanelState state)
		{
			if (state == _state)
			{
				return;
			}
			_state = state;
			Selectable.Transition buttonTransition = Selectable.Transition.ColorTint;
			bool soundsEnabled = true;
			bool changeColor = false;
			// Tint used with the sepia material; only Anavailable replaces it.
			Color color = ColorUtils.ColorInactive;
			switch (state)
			{
			case WeaponPanelState.Active:
				break;
			case WeaponPanelState.Inactive:
			case WeaponPanelState.InactiveFake:
				// _state already holds the new state here, so this is true for Inactive and false
				// for InactiveFake, which keeps the normal look.
				changeColor = _state == WeaponPanelState.Inactive;
				buttonTransition = Selectable.Transition.None;
				soundsEnabled = false;
				var toggle = Toggle;
				// A selected toggle keeps its look; otherwise any running click pulse is
				// cancelled.
				if (toggle == null || !toggle.isOn)
				{
					StopAnimationClick();
				}
				break;
			case WeaponPanelState.Anavailable:
				changeColor = true;
				buttonTransition = Selectable.Transition.None;
				color = ColorUtils.ColorAnavilable;
				soundsEnabled = false;
				StopAnimationClick();
				break;
			case WeaponPanelState.HighPrice:
				changeColor = true;
				soundsEnabled = false;
				break;
			default:
				Debug.LogWarning("Unknown weapon panel state: " + state);
				break;
			}
			if (changeColor)
			{
				var mat = Share.PrefabLinks.SepiaMaterial;
				UnitIcon.material = mat;
				UnitIcon.color = color;
				if (ButtonBase != null)
				{
					ButtonBase.material = mat;
					ButtonBase.color = color;
					if (ButtonSeparator != null)
					{
						ButtonSeparator.material = mat;
						ButtonSeparator.color = color;
					}
				}
				if (LevelPanel != null)
				{
					var image = LevelPanel.GetComponent<Image>();
					image.material = mat;
					image.color = color;
				}
			}
			else
			{
				UnitIcon.material = null;
				UnitIcon.color = ColorUtils.ColorNormal;
				if (ButtonBase != null)
				{
					ButtonBase.material = Share.PrefabLinks.TintOverlayMaterial;
				}
				if (ButtonSeparator != null)
				{
					ButtonSeparator.material = Share.PrefabLinks.TintOverlayMaterial;
				}
				if (LevelPanel != null)
				{
					var image = LevelPanel.GetComponent<Image>();
					image.material = null;
					image.color = ColorUtils.ColorNormal;
				}
				// Puts back the frame color, which the sepia branch overwrites.
				UpdateButtonBaseSprite(true);
			}
			if (ThisButton != null)
			{
				ThisButton.transition = buttonTransition;
				ThisButton.SoundsDisabled = !soundsEnabled;
			}
		}

		/// <summary>
		/// Shows the panel as Inactive with the lab-level requirement text.
		/// </summary>
		public WeaponPanelScript SetNeedLab(int level)
		{
			SetState(WeaponPanelState.Inactive);
			return SetRequirement("Lab.NeedLevel", level);
		}

		/// <summary>
		/// Unlike SetNeedLab, this hides the level badge and uses the Anavailable look; an unknown
		/// producer type logs a warning and uses an empty key.
		/// </summary>
		public WeaponPanelScript SetNeedProducer(WeaponType producerType, int level)
		{
			string lang;
			switch (producerType)
			{
			case WeaponType.Unit:
				lang = "Barrack.Units.NeedLevel";
				break;
			case WeaponType.Spell:
				lang = "Barrack.Spells.NeedLevel";
				break;
			default:
				lang = String.Empty;
				Debug.LogWarning("Unknown weapon type: " + producerType);
				break;
			}
			LevelPanel.SetActive(false);
			SetState(WeaponPanelState.Anavailable);
			return SetRequirement(lang, level);
		}

		private WeaponPanelScript SetRequirement(string textKey, int level)
		{
			// Requirement text is not shown while the tutorial is running.
			if (!QuestsUtils.InTutorial())
			{
				var panelText = RequirementText.GetComponent<TextMeshProUGUI>();
				panelText.text = textKey == null ? String.Empty : textKey.Lang(level);
				RequirementText.SetActive(true);
			}
			return this;
		}

		/// <summary>
		/// Shows the max-level text and then the Anavailable look through SetDisabled.
		/// </summary>
		public WeaponPanelScript SetMaxReached()
		{
			var panelText = RequirementText.GetComponent<TextMeshProUGUI>();
			panelText.text = "Lab.MaxLevel".Lang();
			RequirementText.SetActive(true);
			SetDisabled();
			return this;
		}

		public WeaponPanelScript EnableCheckBox()
		{
			if (Checkbox != null)
			{
				Checkbox.SetActive(true);
			}
			return this;
		}

		public WeaponPanelScript DisableCheckBox()
		{
			if (Checkbox != null)
			{
				Checkbox.SetActive(false);
			}
			return this;
		}

		public bool Checked
		{
			// False when no Checkmark is assigned.
			get { return Checkmark != null && Checkmark.activeSelf; }
		}

		public WeaponPanelScript SetChecked(bool value)
		{
			if (Checkmark != null)
			{
				Checkmark.SetActive(value);
			}
			return this;
		}

		public WeaponPanelScript EnableMinus()
		{
			Minus.SetActive(true);
			return this;
		}

		public WeaponPanelScript DisableMinus()
		{
			Minus.SetActive(false);
			return this;
		}

		public WeaponPanelScript EnableRemove()
		{
			Remove.SetActive(true);
			return this;
		}

		public WeaponPanelScript DisableRemove()
		{
			Remove.SetActive(false);
			return this;
		}

		public WeaponPanelScript EnableInfo(Action<int> action)
		{
			_infoAction = action;
			Info.gameObject.SetActive(true);
			return this;
		}

		public void DisableButton()
		{
			_action = null;
		}

		/// <summary>
		/// Plain click mode: OnButton passes Index to action, and hold handling is turned off.
		/// </summary>
		public WeaponPanelScript EnableButton(Action<int> action)
		{
			_action = action;
			ThisButton.PressAndHold = false;
			ThisButton.interactable = true;
			ThisButton.enabled = true;
			return this;
		}

		/// <summary>
		/// The frame is redrawn only when the flag actually changes.
		/// </summary>
		public WeaponPanelScript SetClan(bool clan)
		{
			if (_clan != clan)
			{
				_clan = clan;
				UpdateButtonBaseSprite(true);
			}
			return this;
		}

		public bool IsClan()
		{
			return _clan;
		}

		/// <summary>
		/// Hold mode: the button reports through OnHoldButton and OnReleaseButton, and pause and
		/// zeroRelease are passed straight to the button.
		/// </summary>
		public WeaponPanelScript EnablePressAndHold(Action<int, int, int> hold, Action<int, int> release, TimeSpan pause = default(TimeSpan), bool zeroRelease = false)
		{
			var button = ThisButton;
			button.PressAndHold = true;
			button.interactable = true;
			button.enabled = true;
			button.Pause = pause;
			button.ZeroRelease = zeroRelease;
			_holdAction = hold;
			_releaseAction = release;
			return this;
		}

		public WeaponPanelScript DisablePressAndHold()
		{
			var button = ThisButton;
			button.PressAndHold = false;
			button.interactable = false;
			button.enabled = false;
			return this;
		}

		private void OnToggle(bool value)
		{
			// A selected toggle enlarges the frame by 10%; only the sprite switches, and the frame
			// color is kept.
			ButtonBase.gameObject.transform.localScale = value ? new Vector3(1.1f, 1.1f, 1f) : new Vector3(1f, 1f, 1f);
			UpdateButtonBaseSprite(false);
			if (_action != null)
			{
				// The callback runs only when the toggle turns on, not when the group turns it
				// off.
				if (value)
				{
					_action(Index);
				}
			}
		}

		/// <summary>
		/// For units the sprite index is clan*2 + selected, so a selected clan unit uses entry 3
		/// and an unselected plain unit entry 0; spells use entries 0 and 1. A panel without a
		/// Toggle counts as selected. Separators use entry 2 for spells and 0 or 1 for units, by
		/// the clan flag.
		/// </summary>
		private void UpdateButtonBaseSprite(bool andColor)
		{
			bool selected = (Toggle == null || Toggle.isOn);
			ButtonBase.sprite = Type == WeaponType.Unit ?
			    Share.PrefabLinks.UiLinks.Sprites.UnitPanel[(_clan ? 2 : 0) + (selected ? 1 : 0)] :
			    Share.PrefabLinks.UiLinks.Sprites.SpellPanel[selected ? 1 : 0];
			if (andColor)
			{
				ButtonBase.color = Type == WeaponType.Unit ?
				    Share.PrefabLinks.UiLinks.Sprites.UnitPanelColor[(_clan ? 2 : 0) + (selected ? 1 : 0)] :
				    Share.PrefabLinks.UiLinks.Sprites.SpellPanelColor[selected ? 1 : 0];
			}
			if (ButtonSeparator != null)
			{
				ButtonSeparator.sprite = Type == WeaponType.Spell ? Share.PrefabLinks.UiLinks.Sprites.WeaponPanelSeparator[2] : Share.PrefabLinks.UiLinks.Sprites.WeaponPanelSeparator[_clan ? 1 : 0];
				if (andColor)
				{
					ButtonSeparator.color = Type == WeaponType.Spell ? Share.PrefabLinks.UiLinks.Sprites.WeaponPanelSeparatorColor[2] : Share.PrefabLinks.UiLinks.Sprites.WeaponPanelSeparatorColor[_clan ? 1 : 0];
				}
			}
		}

		public void OnButton()
		{
			if (_action != null)
			{
				_action(Index);
			}
		}

		/// <summary>
		/// Plays the click pulse: 0.06 s after the start v is 0.5 and the scale is
		/// ClickAnimationCurve at 0.5; once 0.12 s have passed, the scale goes back to one.
		/// </summary>
		public void Update()
		{
			if (_clickStartTime > 0)
			{
				if (Time.time > _clickStartTime + ClickAnimationTime)
				{
					StopAnimationClick();
				}
				else
				{
					var v = (Time.time - _clickStartTime) / ClickAnimationTime;
					var s = ClickAnimationCurve.Evaluate(v);
					Utils.RectTransform(this).localScale = new Vector3(s, s, 1);
				}
			}
		}

		private void StartAnimateClick()
		{
			// A running pulse is not restarted, and toggle panels never pulse.
			if (_clickStartTime > 0f || _toggleInited)
			{
				return;
			}
			_clickStartTime = Time.time;
		}

		private void StopAnimationClick()
		{
			_clickStartTime = 0f;
			Utils.RectTransform(this).localScale = Vector3.one;
		}

		public void OnInfo()
		{
			if (_infoAction != null)
			{
				_infoAction(Index);
			}
		}

		/// <summary>
		/// cnt and dif come from the press-and-hold button and are passed on together with Index.
		/// </summary>
		public void OnHoldButton(int cnt, int dif)
		{
			StartAnimateClick();
			if (_holdAction != null)
			{
				_holdAction(Index, cnt, dif);
			}
		}

		public void OnReleaseButton(int cnt)
		{
			if (_releaseAction != null)
			{
				_releaseAction(Index, cnt);
			}
		}

		/// <summary>
		/// Reuses the child at index if there is one. Otherwise it takes a production panel from
		/// the UI pool, resets it and appends it under parent without keeping its world position,
		/// so the new panel sits at index only when index equals childCount.
		/// </summary>
		public static WeaponPanelScript ProducePanel(Transform parent, int index)
		{
			WeaponPanelScript panel;
			if (index < parent.childCount)
			{
				panel = parent.GetChild(index).GetComponent<WeaponPanelScript>();
			}
			else
			{
				panel = Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab
				    .GetFromUiPool(3).GetComponent<WeaponPanelScript>();
				panel.Reset();
				panel.gameObject.transform.SetParent(parent, false);
			}
			return panel;
		}

		/// <summary>
		/// Same reuse-or-pool logic as ProducePanel, but with the header panel prefab.
		/// </summary>
		public static WeaponPanelScript Panel(Transform parent, int index)
		{
			WeaponPanelScript panel;
			if (index < parent.childCount)
			{
				panel = parent.GetChild(index).GetComponent<WeaponPanelScript>();
			}
			else
			{
				panel = Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab
				    .GetFromUiPool(3).GetComponent<WeaponPanelScript>();
				panel.Reset();
				panel.gameObject.transform.SetParent(parent, false);
			}
			return panel;
		}
	}
}
