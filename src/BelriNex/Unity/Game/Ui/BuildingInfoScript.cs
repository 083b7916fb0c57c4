/*
 * Runs a Unity panel that shows a building's stats, or a preview of its next level. SetInfo and
 * SetUpgrade both go through SetBasicInfo. It resets the panel, stores the building, user and
 * city, renders the building image and calls UpdateInfo(false). UpdateInfo picks bars and lists
 * from the type of the current level description. Update later calls UpdateInfo(true), which
 * refreshes bars but does not rebuild lists, for buildings whose shown amounts change while open.
 * Scroll entries come from the UI pool, ClearScroll returns them, and UnloadImages releases the
 * shop sprites that ShowNewBuildings loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
	public class BuildingInfoScript : MonoBehaviour {

		/// <summary>
		/// Scale applied to hit points, tower DPS and trap damage before they reach a bar, so 1500
		/// HP is shown as 150.
		/// </summary>
		public const float HpLabelMultiplier = 0.1f;

		public RawImage Image;
		public ParameterBar[] Bars;
		public TextMeshProUGUI Description;
		public TextMeshProUGUI ExtraInfo;
		public TextMeshProUGUI ListHeader;
		public ScrollRect ScrollArea;
		public GameObject UpgradeBlock;
		public CostButton UpgradeButton;
		public TextMeshProUGUI UpgradeNeedTime;
		public TextMeshProUGUI UpgradeNeedHQ;
		public GameObject TutorialArrow;

		public GameObject Parameters;
		public TextMeshProUGUI Range;
		public TextMeshProUGUI TrapRange;
		public TextMeshProUGUI DamageType;
		public TextMeshProUGUI Targets;
		public TextMeshProUGUI Favorite;


		/// <summary>
		/// Upgrade callback. Reset sets it to null, and the Changed listeners re-list units only
		/// while it is null.
		/// </summary>
		Action _upgradeOk;
		Building _bld;
		City _city;
		User _user;
		/// <summary>
		/// Set when the panel is set up. Update waits until more than one second has passed since
		/// this time before refreshing bars.
		/// </summary>
		DateTime _lastUpd = DateTime.MinValue;
		/// <summary>
		/// True in upgrade preview. Bars then read the next level description instead of the
		/// current one.
		/// </summary>
		bool _withUpg = false;
		/// <summary>
		/// Each flag makes sure its Weapons.Changed handler is added at most once per panel
		/// instance. Nothing here removes the handlers or resets the flags.
		/// </summary>
		bool _unitsChangeListening;
		bool _clanTroopsChangeListening;
		/// <summary>
		/// Level passed to the image renderer: the building's level, or that level plus one in
		/// upgrade preview.
		/// </summary>
		int _displayLevel;

		/// <summary>
		/// Icons whose shop sprites ShowNewBuildings loaded. UnloadImages releases them and empties
		/// the list.
		/// </summary>
		readonly List<UnityEngine.UI.Image> _newBuildingImages = new List<Image>();

		/// <summary>
		/// A clan bunker at level 0 gets a fixed ruined-bunker text in place of its normal
		/// description.
		/// </summary>
		public void SetInfo(Building bld, User user) {
			SetBasicInfo(bld, user, false);
			Description.text = bld.Description.SpecialType == SpecialBuilding.ClanBunker && bld.Level == 0 ? LangUtils.Lang("Building.InfoDesc.clan_bunker_ruined") : ShareUtils.DescriptionTxt(bld.Description);
		}

		/// <summary>
		/// Returns a status code. 1 means the upgrade is shown as possible. 2 means the required HQ
		/// level is above the city's HQ level. 3 means the factory case below. 4 means the
		/// resources cannot pay the single cost. The HQ check wins over the factory check, and
		/// payment is tested only when neither applies.
		/// </summary>
		public int SetUpgrade(Building bld, Action upgrade, int amount = 1) {
			_upgradeOk = upgrade;
			SetBasicInfo(bld, Share.User, true);
			UpgradeBlock.SetActive(true);
			UpgradeNeedTime.transform.parent.gameObject.SetActive(true);
			// Price of the next level. It reads _bld, which SetBasicInfo has just assigned.
			Cost cost = Share.User.City.Buildings.Cost(_bld.Description, _bld.Level + 1);
			// The button shows cost times amount: a cost of 100 with amount 2 shows 200.
			UpgradeButton.Set(cost.Resource, cost.Value * amount, upgrade);
			int result = 1;
			if(_bld.NextLevelDescription.RequiresHq > BuildingsUtils.HqLevel(Share.City.Buildings)) {
				string str = LangUtils.Lang("BuildingInfo.NeedHQ", _bld.NextLevelDescription.RequiresHq);
				UpgradeButton.SetDisabled(true,	str);
				UpgradeNeedHQ.text = str;
				UpgradeNeedHQ.transform.parent.gameObject.SetActive(true);
				result = 2;
			} else if(_bld.Description.SpecialType == SpecialBuilding.Factory &&
					  Share.User.City.Buildings.CountOfDescription(_bld.Description) == 1) {
				string lang = LangUtils.Lang("BuildingInfo.NeedFactory");
				UpgradeButton.SetDisabled(true, lang);
				UpgradeNeedHQ.text = lang;
				UpgradeNeedHQ.transform.parent.gameObject.SetActive(true);
				result = 3;
			} else {
				UpgradeNeedHQ.transform.parent.gameObject.SetActive(false);
				if(!Share.User.City.Resources.CanPay(cost)) {
					result = 4;
				}
			}
			// Build time is shown whatever the status code.
			UpgradeNeedTime.text = TimeUtils.ToUiString(_bld.NextLevelDescription.BuildTime);
			TutorialArrow.SetActive(QuestsUtils.InTutorial());

			return result;
		}

		/// <summary>
		/// Passes onlyBars = true, so unit, production and building lists are not rebuilt here.
		/// </summary>
		public void Update() {
			if(NeedUpdate() && (DateTime.UtcNow - _lastUpd) > TimeSpan.FromSeconds(1)) {
				UpdateInfo(true);
			}
		}

		/// <summary>
		/// Only these building kinds show amounts read from live state (stock, queue, troops, ship
		/// cargo), so only they need periodic refresh.
		/// </summary>
		bool NeedUpdate() {
			return _bld is MineBuilding || _bld is CampBuilding || _bld is ProducerBuilding || _bld is ShipBuilding;
		}

		/// <summary>
		/// In info mode nextLevel is curLevel, so every "next" value equals the current one and
		/// SetBar's delta becomes 0. Bar 0 normally holds HP and the type-specific bars follow.
		/// </summary>
		void UpdateInfo(bool onlyBars) {
			var curLevel = _bld.LevelDescription;
			var nextLevel = _withUpg ? _bld.NextLevelDescription : curLevel;
			var maxLevel = _bld.MaxLevelDescription;
			// Traps get no HP bar. Their own bars start at index 0.
			if(!(curLevel is TrapLevel)) {
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.HPIcon, LangUtils.Lang("BuildingInfo.Bar.HP"), _withUpg, curLevel.HitPoints, nextLevel.HitPoints, maxLevel.HitPoints, curLevel.HitPoints, HpLabelMultiplier, false, false);
			}
			if(curLevel is CampLevel) {
				// Camp values are city-wide. Current is total unit capacity. Next is that total
				// plus this camp's gain: 100 total with capacity going 40 to 50 gives 110. Max is
				// the top-level capacity times the number of such buildings allowed at the highest
				// HQ level.
				SetBar(1, Share.PrefabLinks.UiLinks.Sprites.UnitsIcon, LangUtils.Lang("BuildingInfo.Bar.Capacity"), _withUpg,
				       _city.Buildings.WeaponCapacity(WeaponType.Unit),
				       _city.Buildings.WeaponCapacity(WeaponType.Unit) + ((CampLevel)nextLevel).Capacity - ((CampLevel)curLevel).Capacity,
				       ((CampLevel)maxLevel).Capacity * _bld.Description.AvailableCount(Share.ConfigCity.Building[SpecialBuilding.Hq].MaxLevel),
				       _city.Weapons.ProducedWeight(WeaponType.Unit));
				// The unit list and its listener appear only in info mode on a full refresh.
				if(!_withUpg && !onlyBars) {
				    AddUnitsChangeListener();
					ShowUnits(_city);
				}
			} else if(curLevel is ShipLevel) {
				// A ship level is not a trap level, so bar 0 first gets HP above, then the hold
				// bar below replaces it.
				ShipLevel level = (ShipLevel)curLevel;
				SetBar(1, Share.PrefabLinks.UiLinks.Sprites.UnitsIcon, LangUtils.Lang("BuildingInfo.Bar.Army"), _withUpg,
				       level.Room,
				       ((ShipLevel)nextLevel).Room,
				       ((ShipLevel)maxLevel).Room,
				       _user.Pve.Map.Ship.UnitsWeight);
				SetBar(2, Share.PrefabLinks.UiLinks.Sprites.UnitsIcon, LangUtils.Lang("BuildingInfo.Bar.ClanArmy"), _withUpg,
				       level.ClanRoom,
				       ((ShipLevel)nextLevel).ClanRoom,
				       ((ShipLevel)maxLevel).ClanRoom,
				       _user.Pve.Map.Ship.ClanUnitsWeight);
				SetBar(0, Share.PrefabLinks.UiLinks.Sprites.HoldIcon, LangUtils.Lang("BuildingInfo.Bar.Hold"), _withUpg,
				       level.Hold,
				       ((ShipLevel)nextLevel).Hold,
				       ((ShipLevel)maxLevel).Hold,
				       _user.Pve.Map.Ship.Hold.Total);
				// Ship status is refreshed on bar-only passes too, so the remaining sailing time
				// keeps changing while the panel is open.
				if(!_withUpg) {
					UpdateShipStatus(_user);
					if(!onlyBars) {
						ShowShipUnits(_user);
					}
				}
			} else if(curLevel is MineLevel) {
				MineLevel minelLevel = (MineLevel)curLevel;
				ResourceId resource = minelLevel.ProductionResource;
				// The production bar uses scale 1 and no ratio.
				SetBar(1, IconMine(resource), LangUtils.Lang(LangMine(resource)), _withUpg,
				       minelLevel.Production,
				       ((MineLevel)nextLevel).Production,
				       ((MineLevel)maxLevel).Production,
				       minelLevel.Production, 1f, false, false);
				// The stored amount is read only for a building that has a parent and is not under
				// construction. Otherwise the bar shows 0.
				SetBar(2, IconStore(resource), LangUtils.Lang(LangStore(resource)), _withUpg,
				       minelLevel.Capacity,
				       ((MineLevel)nextLevel).Capacity,
				       ((MineLevel)maxLevel).Capacity,
				       _bld.Parent != null && !_bld.UnderConstruction ? ((MineBuilding)_bld).ResourceAvailable() : 0);
			} else if(curLevel is ProducerLevel) {
				ProducerLevel producerLevel = (ProducerLevel)curLevel;
				SetBar(1, IconQueue(producerLevel.ProduceType), LangUtils.Lang("BuildingInfo.Bar.Queue"), _withUpg,
				       producerLevel.QueueLength,
				       ((ProducerLevel)nextLevel).QueueLength,
				       ((ProducerLevel)maxLevel).QueueLength,
				       ((ProducerBuilding)_bld).QueueUsed);
				// Spell capacity is computed like camp capacity above, using queue length as the
				// per-building capacity.
				if(producerLevel.ProduceType == WeaponType.Spell) {
					SetBar(2, Share.PrefabLinks.UiLinks.Sprites.SpellsIcon, LangUtils.Lang("BuildingInfo.Bar.Capacity"), _withUpg,
					       _city.Buildings.WeaponCapacity(WeaponType.Spell),
					       _city.Buildings.WeaponCapacity(WeaponType.Spell) + ((ProducerLevel)nextLevel).QueueLength - ((ProducerLevel)curLevel).QueueLength,
					       ((ProducerLevel)maxLevel).QueueLength * _bld.Description.AvailableCount(Share.ConfigCity.Building[SpecialBuilding.Hq].MaxLevel),
					       _city.Weapons.ProducedWeight(WeaponType.Spell));
				}
				// The list of newly unlocked units or spells is shown only in upgrade preview.
				if(_withUpg && !onlyBars) {
					ShowNewProduction(producerLevel.ProduceType);
				}
			} else if(curLevel is StorageLevel) {
				StorageLevel storeLevel = (StorageLevel)curLevel;
				ResourceCapacity[] capacities = storeLevel.Capacities;
				// Pre-increment puts storage bars at indexes 1, 2 and so on after the HP bar.
				// Resources with zero capacity get no bar and use no index.
				int barInd = 0;
				for(int i = 0; i < capacities.Length; i++) {
					ResourceId resource = capacities[i].Resource;
					int capacity = capacities[i].Capacity;
					if(capacity > 0) {
						// Next and max capacities are read at the same array position i as the
						// current level's entry.
						SetBar(++barInd, IconStore(resource), LangUtils.Lang(LangStore(resource)), _withUpg,
						       capacity,
						       ((StorageLevel)nextLevel).Capacities[i].Capacity,
						       ((StorageLevel)maxLevel).Capacities[i].Capacity,
						       ((StorageBuilding)_bld).ResourceAmount(resource));
					}
				}
				// An HQ upgrade preview lists what the next HQ level unlocks and replaces the
				// description with a warning.
				if(!onlyBars && _bld.Description.SpecialType == SpecialBuilding.Hq && _withUpg) {
					ShowNewBuildings();
					Description.text = LangUtils.Lang<int>("BuildingInfo.WarningUpgradeHQ", _bld.Level);
				}
			} else if(curLevel is ClanBunkerLevel) {
				// Level 0 is the ruined bunker. It counts as holding 0 troops, and its next level
				// also counts as 0 unless this is an upgrade preview.
				int currentLevelTroops = (_bld.Level == 0) ? 0 : ((ClanBunkerLevel)curLevel).UnitCapacity;
				int nextLevelTroops = (_bld.Level == 0 && !_withUpg) ? 0 : ((ClanBunkerLevel)nextLevel).UnitCapacity;
				if(_bld.Level == 0) {
					// Ruined bunker HP bar: current is 0. In preview the next value is the current
					// level's HP, so the delta equals that HP.
					SetBar(0, Share.PrefabLinks.UiLinks.Sprites.HPIcon, LangUtils.Lang("BuildingInfo.Bar.HP"), _withUpg, 0, _withUpg ? curLevel.HitPoints : 0, maxLevel.HitPoints, 0, HpLabelMultiplier);
				} else if(!_withUpg && !onlyBars) {
					AddClanTroopsChangeListener();
					ShowClanUnits(_city, _user);
				}
				SetBar(1, IconQueue(WeaponType.Unit), LangUtils.Lang("BuildingInfo.Bar.Capacity"), _withUpg,
					   currentLevelTroops,
				       nextLevelTroops,
				       ((ClanBunkerLevel)maxLevel).UnitCapacity,
				       _city.Weapons.ClanUnits.Weight);
			} else if(curLevel is TowerLevel) {
				// Towers always use the max-style bar. Normally it shows DPS scaled by 0.1, so 300
				// shows as 30.
				ShooterDescription shooterCur = ((TowerLevel)curLevel).ShooterDesc;
				ShooterDescription shooterNext = ((TowerLevel)nextLevel).ShooterDesc;
				ShooterDescription shooterMax = ((TowerLevel)maxLevel).ShooterDesc;
				int a = shooterCur.Dps;
				int b = shooterNext.Dps;
				int c = shooterMax.Dps;
				float f = HpLabelMultiplier;
				bool m = false;
				string p = LangUtils.Lang("BuildingInfo.Bar.Dps");
				string postfix = null;
				Sprite icon = Share.PrefabLinks.UiLinks.Sprites.DamageIcon;
				// An air sweeper shows damage divided by 10 instead, unscaled and with mul10 set:
				// damage 250 gives 25.
				if(_bld.Description.SpecialType == SpecialBuilding.TurretAirSweeper) {
					p = LangUtils.Lang("BuildingInfo.Bar.AirSweeperDamage");
					postfix = LangUtils.Lang("BuildingInfo.Bar.AirSweeperDamagePostfix");
					icon = Share.PrefabLinks.UiLinks.Sprites.DamageAirSweeperIcon;
					a = shooterCur.Damage / 10;
					b = shooterNext.Damage / 10;
					c = shooterMax.Damage / 10;
					f = 1f;
					m = true;
				}
				SetBar(1, icon, p, true,
				       a,
				       b,
				       c,
				       a, f, m, false, postfix);
				if(!onlyBars) {
					ShowTowerParameters((TowerLevel)curLevel);
				}
			} else if(curLevel is TrapLevel) {
				ShooterDescription shooterCur = ((TrapLevel)curLevel).ShooterDesc;
				ShooterDescription shooterNext = ((TrapLevel)nextLevel).ShooterDesc;
				ShooterDescription shooterMax = ((TrapLevel)maxLevel).ShooterDesc;
				int cnt = 0;
				// cnt moves the next trap bar to the next free index, and the recharge cost bar
				// takes whatever index is left.
				if (_bld.Description.IsTrapMomentoMore) {
					SetBar(cnt++, Share.PrefabLinks.UiLinks.Sprites.DamageAirSweeperIcon,
					       LangUtils.Lang("BuildingInfo.Bar.TrapMomentoMoreDamage"), true,
							shooterCur.MaxWeight,
					       shooterNext.MaxWeight,
					       shooterMax.MaxWeight,
							shooterCur.MaxWeight);
				} else {
					SetBar(cnt++, Share.PrefabLinks.UiLinks.Sprites.DamageIcon,
					       LangUtils.Lang("BuildingInfo.Bar.Damage"), true,
					       shooterCur.Damage,
					       shooterNext.Damage,
					       shooterMax.Damage,
					       shooterCur.Damage, HpLabelMultiplier);
				}
				// Splash range is multiplied by 10 to make an integer, with mul10 set: a range of
				// 1.5 gives 15.
				if(!_bld.Description.IsTrapAirDirect && !_bld.Description.IsTrapMomentoMore) {
					SetBar(cnt++, Share.PrefabLinks.UiLinks.Sprites.DamageRangeIcon,
					       LangUtils.Lang("BuildingInfo.Bar.DamageRange"), true,
					       (((TrapLevel)curLevel).ShooterDesc.ModelSplashRange * 10).IntValue,
					       (((TrapLevel)nextLevel).ShooterDesc.ModelSplashRange * 10).IntValue,
					       (((TrapLevel)maxLevel).ShooterDesc.ModelSplashRange * 10).IntValue,
					       (((TrapLevel)curLevel).ShooterDesc.ModelSplashRange * 10).IntValue, 1f, true, true);
				}
				SetBar(cnt, Share.PrefabLinks.UiLinks.Sprites.GoldMineIcon,
				       LangUtils.Lang("BuildingInfo.Bar.RechargeCost"), true,
				       ((TrapLevel)curLevel).ReloadCost.Value,
				       ((TrapLevel)nextLevel).ReloadCost.Value,
				       ((TrapLevel)maxLevel).ReloadCost.Value,
				       ((TrapLevel)curLevel).ReloadCost.Value);
				if(!onlyBars) {
					ShowTrapParameters((TrapLevel)curLevel);
				}
			}
		}

		/// <summary>
		/// Shown only when the panel has an ExtraInfo field and the viewed user is the local one.
		/// </summary>
		void UpdateShipStatus(User user) {
			if(ExtraInfo == null || user.Id != Share.User.Id)
				return;
			PvePath p = user.Pve.Map.Path;
			if(p.Status == PveStatus.Idle) {
				ExtraInfo.text = LangUtils.Lang("Pve.Idle");
			} else {
				ExtraInfo.text = LangUtils.Lang("Pve.SailTimespan", TimeUtils.ToUiString(p.TimeLeft(true), null, true, true));
			}
			ExtraInfo.transform.parent.gameObject.SetActive(true);
		}

		/// <summary>
		/// The handler re-lists units only if the panel is active, still shows a camp, and
		/// _upgradeOk is null.
		/// </summary>
		void AddUnitsChangeListener() {
			if(!_unitsChangeListening && _user.Id == Share.User.Id) {
				_unitsChangeListening = true;
				_city.Weapons.Changed += () => {
					if(gameObject.activeInHierarchy && _bld.LevelDescription is CampLevel && _upgradeOk == null) {
						ShowUnits(_city);
					}
				};
			}
		}

		void AddClanTroopsChangeListener() {
			if(!_clanTroopsChangeListening && _user.Id == Share.User.Id) {
				_clanTroopsChangeListening = true;
				_city.Weapons.Changed += () => {
					if(gameObject.activeInHierarchy && _bld.LevelDescription is ClanBunkerLevel && _upgradeOk == null) {
						ShowClanUnits(_city, _user);
					}
				};
			}
		}

		/// <summary>
		/// Reset runs first so sections from the previously shown building are hidden before the
		/// new data is applied. The image is rendered at size 1024.
		/// </summary>
		void SetBasicInfo(Building bld, User user, bool withUpg) {
			Reset();
			_lastUpd = DateTime.UtcNow;
			_bld = bld;
			_user = user;
			_city = user.City;
			_withUpg = withUpg;
			_displayLevel = withUpg ? _bld.Level + 1 : _bld.Level;
			BuildingRendererHelper.RenderBuildingToImage(_bld.Description, _displayLevel, Image, 1024);
			UpdateInfo(false);
		}
		
		/// <summary>
		/// The header is always shown. condition only decides whether entries are added, so a
		/// failed check leaves an empty list under the header. Own weapons come first, then clan
		/// weapons marked as clan.
		/// </summary>
		void FillUnits(string title, IEnumerable<Weapon> weapons, IEnumerable<Weapon> clanWeapons, Func<bool> condition = null) {
			ListHeader.text = title;
			ListHeader.transform.parent.gameObject.SetActive(true);
			ClearScroll();
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 0.8f;
			if(condition == null || condition()) {
				if(weapons != null) {
					foreach(Weapon weapon in weapons) {
						AddUnitPanel(weapon, false);
					}
				}
				if(clanWeapons != null) {
					foreach(Weapon weapon in clanWeapons) {
						AddUnitPanel(weapon, true);
					}
				}
			}
			ScrollTo0();
		}

		void AddUnitPanel(Weapon weapon, bool clan) {
			GameObject go = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, 3);
			WeaponPanelScript p = go.GetComponent<WeaponPanelScript>();
			p.Set(weapon.Type, weapon.DescriptionId, weapon.Level, true);
			p.SetCount(weapon.Count, true);
			p.SetClan(clan);
			p.SetCountOnCenter();
			go.transform.SetParent(ScrollArea.content.transform, false);
		}

		/// <summary>
		/// Ship units are listed for the owner, or for a viewer in the same non-empty clan.
		/// </summary>
		void ShowShipUnits(User user) {
			FillUnits(
				LangUtils.Lang("BuildingInfo.ListHeader.ShipUnits"),
				user.Pve.Map.Ship.Units,
				user.Pve.Map.Ship.ClanUnits,
				() => Share.User.Id == user.Id || (!user.Clan.Empty && Share.User.Clan == user.Clan));
		}

		void ShowClanUnits(City city, User user) {
			FillUnits(
				LangUtils.Lang("BuildingInfo.ListHeader.Reinforcement"),
				null,
				city.Weapons.ClanUnits,
				() => Share.User.Id == user.Id || (!user.Clan.Empty && Share.User.Clan == user.Clan));
		}

		/// <summary>
		/// Each unit entry is rebuilt as a new Weapon with the city's researched level for its
		/// description and the same count. The Select runs lazily, inside FillUnits.
		/// </summary>
		void ShowUnits(City city) {
			FillUnits(
				LangUtils.Lang("BuildingInfo.ListHeader.Units"),
				city.Weapons[WeaponType.Unit].Select(w => {
								   var ud = city.Config.Unit[w.DescriptionId];
								   int l = city.Research.UnitLevel(ud);
								   return new Weapon(ud.Type, ud.Id, l, w.Count);
							   }), null);
		}

		/// <summary>
		/// Unity cannot start a coroutine on an inactive object, so the reset waits until both the
		/// panel and the scroll area are active.
		/// </summary>
		void ScrollTo0() {
			if(gameObject.activeInHierarchy && ScrollArea.gameObject.activeInHierarchy) {
				StartCoroutine(DoScrollTo0());
			}
		}

		/// <summary>
		/// Waits one frame so the position is set after newly added children have been laid out.
		/// </summary>
		IEnumerator DoScrollTo0() {
			yield return null;
			ScrollArea.horizontalNormalizedPosition = 0;
		}

		/// <summary>
		/// Scrolls back to the start each time the panel becomes active.
		/// </summary>
		public void OnEnable() {
			if (ScrollArea.gameObject.activeInHierarchy) {
				StartCoroutine(DoScrollTo0());
			}
		}

		/// <summary>
		/// For each building description there are two cases. If it first becomes available at the
		/// next HQ level and none is built, it is shown as newly unlocked. Otherwise the extra
		/// count is allowed(hq+1) minus max(allowed(hq), built). For example, with 2 allowed now, 3
		/// next and 2 built, 1 is shown; a count of 0 or less is skipped. Only descriptions that
		/// have a shop sprite get an icon.
		/// </summary>
		void ShowNewBuildings() {
			ListHeader.text = LangUtils.Lang("BuildingInfo.ListHeader.HQ");
			ListHeader.transform.parent.gameObject.SetActive(true);
			int hq = BuildingsUtils.HqLevel(Share.City.Buildings);
			BuildingDescription[] buildingDescriptions = Share.ConfigCity.Building.Descriptions;
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 1;
			for(int j = 0; j < buildingDescriptions.Length; j++) {
				int availableCount = 0;
				int countOf = Share.City.Buildings.CountType(buildingDescriptions[j]);
				bool nextHqLevelBlock = buildingDescriptions[j].MinHqLevel() == (hq + 1) && countOf == 0;
				if(!nextHqLevelBlock) {
					availableCount = buildingDescriptions[j].AvailableCount(hq + 1) - Math.Max(buildingDescriptions[j].AvailableCount(hq), countOf);
				}
				if(nextHqLevelBlock || availableCount > 0) {
					string name = buildingDescriptions[j].Name;
					if(Share.ImageManager.ShopSpriteExists(name)) {
						GameObject go = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.BuildingIconPanelPrefab, 3);
						BuildingIconScript script = go.GetComponent<BuildingIconScript>();
						script.Set(buildingDescriptions[j], availableCount, nextHqLevelBlock);
						go.transform.SetParent(ScrollArea.content.transform, false);
						// The icon stays hidden until its sprite has loaded asynchronously.
						script.Icon.enabled = false;
						Share.ImageManager.LoadShopSprite(name, script.Icon, () => {
							script.Icon.enabled = true;
						});
						_newBuildingImages.Add(script.Icon);
					}
				}
			}
			ScrollTo0();
		}

		/// <summary>
		/// Public so the owner can release sprites loaded by ShowNewBuildings.
		/// </summary>
		public void UnloadImages() {
			for(int i = 0; i < _newBuildingImages.Count; i++) {
				Share.ImageManager.UnloadSpriteFromImage(_newBuildingImages[i]);
			}
			_newBuildingImages.Clear();
		}

		/// <summary>
		/// Lists units or spells produced by this building's description that unlock at its next
		/// level. The header appears only if at least one matched.
		/// </summary>
		void ShowNewProduction(WeaponType weaponType) {
			bool show = false;
			IEnumerable<IWeaponDescription> items = weaponType == WeaponType.Unit ? (IEnumerable<IWeaponDescription>)Share.ConfigCity.Unit.Descriptions : Share.ConfigCity.Spell.Descriptions;
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 1f;
			foreach(IWeaponDescription weapon in items) {
				if(weapon.Producer == _bld.DescriptionId && weapon.ProducerLevel == _bld.Level + 1) {
					GameObject go = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
					WeaponPanelScript script = go.GetComponent<WeaponPanelScript>();
					script.Set(weapon.Type, weapon.Id, 1, false);
					go.transform.SetParent(ScrollArea.content.transform, false);
					show = true;
				}
			}
			if(show) {
				ListHeader.text = LangUtils.Lang("BuildingInfo.ListHeader.Production");
				ListHeader.transform.parent.gameObject.SetActive(true);
				ScrollTo0();
			}
		}

		/// <summary>
		/// Any resource other than gold gets the steam variant. IconMine, LangStore and LangMine
		/// follow the same rule.
		/// </summary>
		Sprite IconStore(ResourceId res) {
			return res == ResourceId.Gold ? Share.PrefabLinks.UiLinks.Sprites.GoldStoreIcon : Share.PrefabLinks.UiLinks.Sprites.SteamStoreIcon;
		}

		Sprite IconMine(ResourceId res) {
			return res == ResourceId.Gold ? Share.PrefabLinks.UiLinks.Sprites.GoldMineIcon : Share.PrefabLinks.UiLinks.Sprites.SteamMineIcon;
		}

		Sprite IconQueue(WeaponType weapon) {
			return weapon == WeaponType.Spell ? Share.PrefabLinks.UiLinks.Sprites.SpellsQueueIcon : Share.PrefabLinks.UiLinks.Sprites.UnitsQueueIcon;
		}

		string LangStore(ResourceId res) {
			return res == ResourceId.Gold ? "BuildingInfo.Bar.GoldStore" : "BuildingInfo.Bar.SteamStore";
		}

		string LangMine(ResourceId res) {
			return res == ResourceId.Gold ? "BuildingInfo.Bar.GoldMine" : "BuildingInfo.Bar.SteamMine";
		}

		/// <summary>
		/// next becomes a delta before scaling, and scaling truncates. For example, val 1500, next
		/// 1800, max 2000 and mul 0.1 give val 150, delta 30 and max 200. With withMax the bar runs
		/// 0..max and shows val plus the delta. Otherwise it runs 0..val, shows current, and uses
		/// useRatio.
		/// </summary>
		void SetBar(int ind, Sprite icon, string txt, bool withMax, int val, int next, int max, int current, float mul = 1f,
		            bool mul10 = false, bool useRatio = true, string postfix = null) {
			next -= val;
			if(mul != 1f) {
				max = (int)(max * mul);
				val = (int)(val * mul);
				next = (int)(next * mul);
				current = (int)(current * mul);
			}

			if(withMax) {
				Bars[ind].Set(icon, txt, 0, max, val, next, mul10, false, postfix);
			} else {
				Bars[ind].Set(icon, txt, 0, val, current, 0, mul10, useRatio, postfix);
			}
			Bars[ind].gameObject.SetActive(true);
		}
	
		/// <summary>
		/// Range reads "min-max" only when the minimum range is above 0. A crossbow turret with a
		/// mode above 0 adds 3 to its range and targets ground only; in mode 0 it targets both.
		/// </summary>
		void ShowTowerParameters(TowerLevel tower) {
			ShooterDescription shooter = tower.ShooterDesc;
			string rangeMin = (tower.MinRange > 0) ? string.Format("{0}-", tower.MinRange) : string.Empty;
			Range.transform.parent.gameObject.SetActive(true);
			TrapRange.transform.parent.gameObject.SetActive(false);
			FInt currentRange = tower.Range;
			if(_bld.Description.SpecialType == SpecialBuilding.TurretXBow && ((TowerBuilding)_bld).Mode > 0)
				currentRange += 3;
			Range.text = LangUtils.Lang("WeaponInfo.Distance.Value", string.Format("{0}{1}", rangeMin, currentRange));

			DamageType.text = shooter.ModelSplashRange == 0 ?
				LangUtils.Lang("WeaponInfo.DamageType.Single") : LangUtils.Lang("WeaponInfo.DamageType.Splash");

			IBuildingWithMode towerWithMode = _bld as IBuildingWithMode;
			if(towerWithMode != null && _bld.Description.SpecialType == SpecialBuilding.TurretXBow) {
				Targets.text = towerWithMode.Mode == 0 ? LangUtils.Lang("WeaponInfo.Targets.Both") : LangUtils.Lang("WeaponInfo.Targets.Ground");
			} else {
				switch(shooter.DamageBits) {
				case DamageBits.Ground:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Ground");
					break;
				case DamageBits.Air:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Air");
					break;
				default:
					Targets.text = LangUtils.Lang("WeaponInfo.Targets.Both");
					break;
				}
			}
			Favorite.transform.parent.gameObject.SetActive(false);
			Parameters.SetActive(true);
		}

		void ShowTrapParameters(TrapLevel trap) {
			ShooterDescription shooter = trap.ShooterDesc;
			TrapRange.transform.parent.gameObject.SetActive(true);
			Range.transform.parent.gameObject.SetActive(false);
			// Rounded to one decimal, and "0.#" drops a zero fraction: 2.0 shows as "2", 1.5 as
			// "1.5".
			TrapRange.text = LangUtils.Lang("WeaponInfo.Distance.Value", string.Format("{0}",Math.Round(trap.ActivationRange.ToFloat(),1).ToString("0.#")));
			DamageType.text = shooter.ModelSplashRange == 0
				? LangUtils.Lang("WeaponInfo.DamageType.Single")
				: LangUtils.Lang("WeaponInfo.DamageType.Splash");
			switch(shooter.DamageBits) {
			case DamageBits.Ground:
				Targets.text = LangUtils.Lang("WeaponInfo.Targets.Ground");
				break;
			case DamageBits.Air:
				Targets.text = LangUtils.Lang("WeaponInfo.Targets.Air");
				break;
			default:
				Targets.text = LangUtils.Lang("WeaponInfo.Targets.Both");
				break;
			}
			Favorite.transform.parent.gameObject.SetActive(false);
			Parameters.SetActive(true);
		}

		/// <summary>
		/// Hides every optional section and all bars, clears the scroll contents and sets
		/// _upgradeOk to null.
		/// </summary>
		void Reset() {
			_upgradeOk = null;
			UpgradeBlock.SetActive(false);
			UpgradeNeedTime.transform.parent.gameObject.SetActive(false);
			Parameters.SetActive(false);
			Description.text = string.Empty;
			ListHeader.transform.parent.gameObject.SetActive(false);
			ClearScroll();
			ScrollArea.normalizedPosition = Vector2.zero;
			if(ExtraInfo != null) {
				ExtraInfo.transform.parent.gameObject.SetActive(false);
			}
			for(int i = 0; i < Bars.Length; i++) {
				Bars[i].gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Sprites on building icons are unloaded first, including inactive children, then every
		/// child of the content transform goes back to the UI pool.
		/// </summary>
		void ClearScroll() {
			BuildingIconScript[] bici = ScrollArea.GetComponentsInChildren<BuildingIconScript>(true);
			if(bici != null) {
				for(int i = 0; i < bici.Length; i++) {
					Share.ImageManager.UnloadSpriteFromImage(bici[i].Icon);
				}
			}
			Share.Pools.UiPool.AllChildrenToPool(ScrollArea.content.transform);
		}

	}
}
