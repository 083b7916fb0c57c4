/*
 * Shows the PVE ship's hold (gold, steam and fill percent), its army weight against the ship
 * building's room, and the total unit power. Update advances the pulse tweens and smooth bar
 * fillers every frame. It reads the animator's hold and units at most once per 0.3 s of real time.
 * It rewrites texts and bars only when a running hash of those values, or the ship building's
 * level, has changed.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BelriNex.Model.Pve;
using BelriNex.Unity.Game.Ui.Common;
using BelriNex.Model;
using BelriNex.Model.User;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveShipHoldInfo : MonoBehaviour
	{
		public TextMeshProUGUI ShipGold;
		public TextMeshProUGUI ShipSteam;
		public Image ShipLoadGold;
		public Image ShipLoadSteam;
		public TextMeshProUGUI ShipUnits;
		public Image ShipUnitsBar;
		public TextMeshProUGUI ShipDamage;
		public TextMeshProUGUI Hold;
		public RectTransform GoldPosition;
		public RectTransform SteamPosition;
		public GameObject UnitsPlusButton;
		public GameObject UnitsPlusButtonHightlight;
		public GameObject UnitsList;
		public Transform UnitsListContent;
		public GameObject HoldLoadInfo;
		public TextMeshProUGUI HoldLoadInfoSpeedText;

		private float _nextUpdateTime;
		private int _lastHashCode;

		private ScaleTween _goldTween;
		private ScaleTween _steamTween;
		private UiProgressSmoothFiller _goldProgressFiller;
		private UiProgressSmoothFiller _steamProgressFiller;
		private UiProgressSmoothFiller _unitsProgressFiller;

		private ShipBuilding _shipBuilding;
		private int _lastShipBuildingLevel;
		private int _myUnitsMax;
		private User _lastUser;

		private const string FullSpeedColor = "0A6F11";
		private const string DropSpeedColor = "F94E38";

		public void Awake()
		{
			_goldTween = new ScaleTween(GoldPosition, 1f, 1.2f);
			_steamTween = new ScaleTween(SteamPosition, 1f, 1.2f);
			_goldProgressFiller = new UiProgressSmoothFiller
			{
				ResourceAmount = ShipGold,
				FillerImage = ShipLoadGold,
				MaxFillTime = 1.3f,
			};
			_steamProgressFiller = new UiProgressSmoothFiller
			{
				ResourceAmount = ShipSteam,
				FillerImage = ShipLoadSteam,
				MaxFillTime = 1.3f,
			};
			_unitsProgressFiller = new UiProgressSmoothFiller
			{
				ResourceAmount = ShipUnits,
				FillerImage = ShipUnitsBar,
				MaxFillTime = 1.3f,
			};
			global::Unity.Localization.Lang.Instance.LanguageChanged += OnLangChanged;
		}

		public void AnimateGold()
		{
			// Ignored while a pulse is running, so repeated calls don't restart it.
			if (!_goldTween.Running)
				_goldTween.Start(0.07f);
		}

		public void AnimateSteam()
		{
			if (!_steamTween.Running)
				_steamTween.Start(0.07f);
		}

		public void Update()
		{
			if (_goldTween.Running)
				_goldTween.Update();

			if (_steamTween.Running)
				_steamTween.Update();

			_goldProgressFiller.Update();
			_steamProgressFiller.Update();
			_unitsProgressFiller.Update();

			if (Time.realtimeSinceStartup < _nextUpdateTime)
				return;

			_nextUpdateTime = Time.realtimeSinceStartup + 0.3f;

			CheckForShipBuilding();

			var pveShip = Share.User.Pve.Map.Ship;
			BelriNex.Model.Types.Resources res = Share.PveAnimator.Hold;
			var units = Share.PveAnimator.Units;
			var clanUnits = Share.PveAnimator.ClanUnits;
			int unitsWeight = 0;
			int unitsCount = 0;
			int unitPower = 0;
			// Running hash: before each value is added, the total is multiplied by 314159, so a
			// change in any amount or unit entry changes the result.
			int hash = 1;
			hash = hash * 314159 + res.Gold;
			hash = hash * 314159 + res.Steam;
			if (units != null)
			{
				for (int i = 0; i < units.Count; i++)
				{
					Weapon weapon = units[i];
					var config = Share.ConfigCity;
					var description = config.Unit[weapon.DescriptionId];
					unitsWeight += weapon.Count*description.Weight;
					unitPower += weapon.Count * description.Level(ShareUtils.LearnedLevel(description)).PvePower;
					// Packs level from bit 24, description id from bit 16 and count in the low
					// bits; for example, level 2, id 5 and count 10 give 33554432 + 327680 + 10 =
					// 33882122.
					int unitHash = (weapon.Level << 24) | (weapon.DescriptionId << 16) | (weapon.Count);
					hash = hash*314159 + unitHash;
				}
				// Only own units are counted here, so the plus-button highlight compares own
				// weight with the room, while the bar also includes clan units.
				unitsCount = unitsWeight;
			}
			if (clanUnits != null)
			{
				for (int i = 0; i < clanUnits.Count; i++)
				{
					Weapon weapon = clanUnits[i];
					var config = Share.ConfigCity;
					var description = config.Unit[weapon.DescriptionId];
					unitsWeight += weapon.Count*description.Weight;
					unitPower += weapon.Count * description.Level(ShareUtils.LearnedLevel(description)).PvePower;
					int unitHash = (weapon.Level << 24) | (weapon.DescriptionId << 16) | (weapon.Count);
					hash = hash * 314159 + unitHash;
				}
			}

			bool needUpdate = false;
			// _lastShipBuildingLevel starts at 0, so a nonzero building level loads the room on
			// the first pass.
			if (_shipBuilding.Level != _lastShipBuildingLevel)
			{
				_lastShipBuildingLevel = _shipBuilding.Level;
				_myUnitsMax = ((ShipLevel) _shipBuilding.LevelDescription).Room;
				needUpdate = true;
			}

			if (hash != _lastHashCode)
			{
				_lastHashCode = hash;

				int holdCapacity = pveShip.HoldCapacity;
				// Integer percent of hold used: 300 gold + 200 steam in a 2000 hold gives
				// 500*100/2000 = 25.
				Hold.text = LangUtils.Lang("Pve.Capacity",
					(res.Gold + res.Steam)*100/holdCapacity);
				ShipDamage.text = LangUtils.Lang("Pve.UnitsPower",
					TimeUtils.ToStringWithSpaces(unitPower/100));

				_goldProgressFiller.SetValues(res.Gold, holdCapacity, 0L, false);
				_steamProgressFiller.SetValues(res.Steam, holdCapacity, res.Gold, false);

				if (UnitsList.activeSelf)
					UpdateUnitsList();

				needUpdate = true;
			}

			if (needUpdate)
			{
				_unitsProgressFiller.SetValues(unitsWeight, _myUnitsMax, 0L, false);

				if (UnitsPlusButton.activeSelf)
					UnitsPlusButtonHightlight.SetActive(unitsCount < _myUnitsMax);
			}
		}

		private void CheckForShipBuilding()
		{
			// A change of the Share.User reference re-fetches the ship building, and so does the
			// first call, when _lastUser is null.
			if (_lastUser != Share.User)
			{
				_lastUser = Share.User;
				_shipBuilding = PveScene.GetMyShipBuilding();
			}
		}

		public void ToggleVisibility()
		{
			var newActive = !UnitsList.activeSelf;
			UnitsList.SetActive(newActive);
			if (newActive)
				UpdateUnitsList();
		}

		/// <summary>
		/// Own units are shown at their researched level and clan units as stored. Panels are
		/// reused by index, those past the last one go back to the pool, and an empty list closes
		/// itself.
		/// </summary>
		private void UpdateUnitsList()
		{
			int index = 0;

			foreach (var weapon in Share.User.Pve.Map.Ship.Units)
			{
				WeaponPanelScript.Panel(UnitsListContent, index++).SetFromWeapon(
					new Weapon(WeaponType.Unit, weapon.DescriptionId,
						Share.User.City.Research.LearnedLevel(WeaponType.Unit, weapon.DescriptionId),
						weapon.Count))
					.SetClan(false);
			}

			foreach (var weapon in Share.User.Pve.Map.Ship.ClanUnits)
			{
				WeaponPanelScript.Panel(UnitsListContent, index++).SetFromWeapon(weapon).SetClan(true);
			}

			Share.Pools.UiPool.TailChildrenToPool(UnitsListContent.transform, index);

			if (index == 0)
				UnitsList.SetActive(false);
		}

		public RectTransform GetResourceTransform(ResourceId resourceId)
		{
			if (resourceId == ResourceId.Gold)
				return GoldPosition;
			if (resourceId == ResourceId.Steam)
				return SteamPosition;
			return null;
		}

		public void UpdatePlusButton(bool show)
		{
			UnitsPlusButton.SetActive(show);
			// Showing the plus button closes an open units list.
			if (show && UnitsList.activeSelf)
				ToggleVisibility();
		}

		public void OnClickUnits()
		{
			if (Share.PrimaryScenes.QuestDialog.Active)
				return;

			if (UnitsPlusButton.activeSelf)
				Share.PrimaryScenes.ShowPveArmyPickerScene(null, "Ok");
			else
				ToggleVisibility();
		}

		public void OnClickHold()
		{
			HoldLoadInfo.SetActive(!HoldLoadInfo.activeSelf);
			if (!HoldLoadInfo.activeSelf)
				return;

			var ship = Share.User.Pve.Map.Ship;
			var hold = (int)((float)ship.Hold.Total / ship.HoldCapacity * 100);
			var speedDrop = Share.User.Pve.Map.ConfigMap.SpeedDrop;
			// Scanning from the end picks the last SpeedDrop entry whose Percent is at or below
			// the load; with thresholds 0, 50 and 80 and a load of 75, that is the 50 entry. If
			// none matches, the text is left unchanged.
			for (int i = speedDrop.Length - 1; i >= 0; i--)
			{
				var drop = speedDrop[i];
				if (hold < drop.Percent)
					continue;

				HoldLoadInfoSpeedText.text = LangUtils.Lang("Pve.ShipSpeed",
					drop.Value >= 100 ? FullSpeedColor : DropSpeedColor, drop.Value);
				break;
			}
		}

		private void OnLangChanged()
		{
			// Zeroing the timer and hash makes the next Update reread the data and, as long as the
			// new hash is nonzero, rewrite the texts in the new language.
			_nextUpdateTime = 0f;
			_lastHashCode = 0;
		}
	}
}
