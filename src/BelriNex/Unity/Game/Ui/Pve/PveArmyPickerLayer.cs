/*
 * Lets the player load units onto the PvE ship from two sources, the city's produced units and its
 * clan units. In the normal mode, moves are staged and sent only when OK is pressed; in gem mode,
 * units are bought and loaded at once. Staged moves live in _moved, keyed by unit id, and
 * _movedClan, keyed by id plus level times 100, with their summed weights in _movedWeight and
 * _movedWeightClan. The ship lists hold what is already aboard plus zero-count placeholders for
 * newly staged types. Each user action changes that state and then calls the Prepare methods,
 * which rebuild pooled panels by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve {
    public class PveArmyPickerLayer : UiLayerWithFrame {

        /// <summary>
        /// Limit on distinct unit ids in the own part of the ship; a full set of slots still
        /// accepts more of a type already aboard.
        /// </summary>
        public const int MaxShipSlots = 4;
        /// <summary>
        /// Limit on distinct id and level pairs in the clan part of the ship.
        /// </summary>
        public const int MaxClanSlots = 2;

        public GameObject BaseArmyTip;
        public GameObject Title;
        public GameObject RedTitle;
        public Transform ShipArmyContent;
        public Transform ShipClanArmyContent;
        public Transform BaseArmyContent;
        public Transform BaseArmyContentGems;
        public TMPro.TextMeshProUGUI UnitsCountText;
        public TMPro.TextMeshProUGUI UnitsPowerText;
        public TMPro.TextMeshProUGUI OkButtonText;
        public TMPro.TextMeshProUGUI BaseUnits;
        public TMPro.TextMeshProUGUI ShipUnits;
        public TMPro.TextMeshProUGUI ClanUnits;
        public Button ChangeModeButton;
        public TMPro.TextMeshProUGUI ChangeModeButtonText;
        public Image ChangeModeButtonImage;
        public ScrollRect UnitsScroll;
        public GameObject BaseArmyGemsObject;
        public GameObject BaseArmyObject;
        public GameObject MaxButton;
        public Image MaxButtonImage;
        public GameObject MaxCostObject;
        public ResourceAmount MaxCost;
        public GameObject MaxButtonArrow;
        public GameObject OkButtonArrow;
        public GameObject ProduceArrow;
        public GameObject InfoText;

        /// <summary>
        /// Not readonly because MaxForGemsCost swaps a snapshot copy back in after its trial run.
        /// </summary>
        private Dictionary<int, int> _moved = new Dictionary<int, int>();
        /// <summary>
        /// Key is id + level * 100, so id 7 at level 3 is stored as 307.
        /// </summary>
        private readonly Dictionary<int, int> _movedClan = new Dictionary<int, int>();
        /// <summary>
        /// When true, the lower list offers buyable units instead of stored ones.
        /// </summary>
        private bool _forGems;
        private int _movedWeight;
        private int _movedWeightClan;

        /// <summary>
        /// Also replaced by MaxForGemsCost's snapshot. Entries carry the count really aboard, and
        /// Count adds the staged amount on top.
        /// </summary>
        private List<Weapon> _shipUnits = new List<Weapon>();
        private readonly List<Weapon> _shipClanUnits = new List<Weapon>();
        private readonly List<Weapon> _clanUnits = new List<Weapon>();
        private readonly List<ProducedWeapon> _baseUnits = new List<ProducedWeapon>();

        /// <summary>
        /// Set when a ship panel shows its remove button while a press on it is still held, so the
        /// click ending that press does not open the remove dialog; OnRemove and OnRemoveClan
        /// consume it.
        /// </summary>
        bool _skipRemove;
        Action _onOk;
        /// <summary>
        /// Makes nested calls to PrepareBaseUnits return at once.
        /// </summary>
        bool _inPrepare;

        /// <summary>
        /// Sends all staged moves in one LoadUnits call, logs statistics, closes, bumps the visit
        /// counter that PrepareTexts reads for tutorial arrows, then runs the callback given to
        /// Set.
        /// </summary>
        public void OnOk() {

            // Storage weight for the statistics call covers both produced and clan units.
            int storageWeight = Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight;
            if (_movedWeight > 0 || _movedWeightClan > 0) {
                var units = new List<Weapon>();
                foreach (int did in _moved.Keys) {
                    // Own units are loaded at the city's current research level for their id.
                    if (_moved[did] > 0) units.Add(new Weapon(WeaponType.Unit, did, Share.City.Research.UnitLevel(did), _moved[did]));
                }
                var clanUnits = new List<Weapon>();
                foreach (int val in _movedClan.Keys) {
                    // Decodes the composite key; this recovers the id only while ids stay below
                    // 100, e.g. 307 gives level 3 and id 7.
                    int level = val / 100, did = val % 100;
                    if (_movedClan[val] > 0) clanUnits.Add(new Weapon(WeaponType.Unit, did, level, _movedClan[val]));
                }
                Share.Client.Pve.LoadUnits(units.ToArray(), clanUnits.ToArray(), false, true);
            }

            StatisticUtils.ArmyPickupClose(_movedWeight + _movedWeightClan, storageWeight, "ok");
            Scene.Close();
            UserLocalData.ArmyPickerVisitCounterIncrease();
            if (_onOk != null) _onOk();

        }

        /// <summary>
        /// Handler for city weapon changes: reloads the stock copies and rebuilds the base panels,
        /// own ship panels and texts, keeping the staged moves as they are.
        /// </summary>
        void BaseUnitsChanged() {

            _baseUnits.Clear();
            _baseUnits.AddRange(Share.User.City.Weapons[WeaponType.Unit]);
            _clanUnits.Clear();
            _clanUnits.AddRange(Share.User.City.Weapons.ClanUnits.ToArray());

            PrepareBaseUnits();
            PrepareShipUnits();
            PrepareTexts();

        }

        /// <summary>
        /// A research change only rebuilds the lower list.
        /// </summary>
        void BaseUnitsResearched(WeaponType type, int id, int lvl) {
            PrepareBaseUnits();
        }

        /// <summary>
        /// Weight capacity of the player's ship for own units; MaxShipClanArmy gives the capacity
        /// for clan units.
        /// </summary>
        private int MaxShipArmy() {
            return PveScene.GetMyShipConfig().Room;
        }

        private int MaxShipClanArmy() {
            return PveScene.GetMyShipConfig().ClanRoom;
        }

        /// <summary>
        /// The two subscriptions are undone in OnExitSceneStack. Reset must run before the Prepare
        /// calls, since they read the lists it copies.
        /// </summary>
        protected override void OnEnterSceneStack() {

            base.OnEnterSceneStack();

            Share.User.City.Weapons.Changed += BaseUnitsChanged;
            Share.User.City.Research.Researched += BaseUnitsResearched;

            Header.SetClose(OnClose);

            Reset();
            PrepareShipClanUnits();
            PrepareShipUnits();
            PrepareBaseUnits();
            PrepareTexts();

        }

        /// <summary>
        /// Copies the ship and storage lists into local state and clears all staging and gem mode;
        /// called on entry and when ActiveChanged finds staged counts no longer covered by stock.
        /// </summary>
        private void Reset() {

            _shipUnits.Clear();
            _shipUnits.AddRange(Share.User.Pve.Map.Ship.Units);
            _shipClanUnits.Clear();
            _shipClanUnits.AddRange(Share.User.Pve.Map.Ship.ClanUnits);
            _clanUnits.Clear();
            _clanUnits.AddRange(Share.User.City.Weapons.ClanUnits.ToArray());
            _baseUnits.Clear();
            _baseUnits.AddRange(Share.User.City.Weapons[WeaponType.Unit]);

            _forGems = false;
            _moved.Clear();
            _movedClan.Clear();
            _movedWeightClan = 0;
            _movedWeight = 0;

        }

        protected override void ActiveChanged(bool value) {

            base.ActiveChanged(value);

            if (value) {

                // Help text shows only while the headquarters is below level 4.
                InfoText.SetActive(BuildingsUtils.Hq(Share.City.Buildings).Level < 4);

                // Stock may have changed while the layer was hidden. If any staged count now
                // exceeds it, e.g. 5 staged of an id with only 3 produced, all staging is dropped
                // rather than trimmed.
                var error = false;
                foreach (var kvp in _moved) {
                    if (Share.User.City.Weapons[WeaponType.Unit].CountProduced(kvp.Key) < kvp.Value) { error = true; break; }
                }
                foreach (var kvp in _movedClan) {
                    if (Share.User.City.Weapons.ClanUnits.Count(kvp.Key % 100, kvp.Key / 100) < kvp.Value) { error = true; break; }
                }
                if (error) Reset();

                PrepareShipClanUnits();
                PrepareShipUnits();
                PrepareBaseUnits();
                PrepareTexts();
                // Return acts as OK while the layer is active; the binding is removed for this
                // layer on deactivation.
                Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnOk, gameObject, 0);

            } else {

                Share.Hotkeys.RemoveAllForLayer(gameObject);

            }

        }

        /// <summary>
        /// Closes without sending: the staged moves are only logged, and the next entry's Reset
        /// discards them.
        /// </summary>
        void OnClose() {
            int storageWeight = Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight;
            StatisticUtils.ArmyPickupClose(_movedWeight + _movedWeightClan, storageWeight, "close");
            Scene.Close();
        }

        protected override void OnExitSceneStack() {

            base.OnExitSceneStack();

            Share.User.City.Weapons.Changed -= BaseUnitsChanged;
            Share.User.City.Research.Researched -= BaseUnitsResearched;

            // Panels go back to the pool so the next entry starts with empty containers.
            Share.Pools.UiPool.AllChildrenToPool(BaseArmyContent, true, false);
            Share.Pools.UiPool.AllChildrenToPool(ShipArmyContent, true, false);
            Share.Pools.UiPool.AllChildrenToPool(ShipClanArmyContent, true, false);

        }

        /// <summary>
        /// Updates the labels, power total, mode texts and tutorial arrows. It reads the ship
        /// panels by index in the order of _shipUnits and _shipClanUnits, so it must run after
        /// PrepareShipUnits and PrepareShipClanUnits.
        /// </summary>
        void PrepareTexts() {

            int pow = 0;

            {
                int index = 0;
                foreach (Weapon w in _shipUnits) {
                    WeaponPanelScript panel = WeaponPanelScript.Panel(ShipArmyContent, index++);
                    // Panel count already includes staged units (see Count), so power reflects
                    // what would be aboard after OK.
                    pow += Share.ConfigCity.Unit[panel.DescriptionId].Level(w.Level).PvePower * panel.GetCount();
                }
            }
            {
                int index = 0;
                foreach (var w in _shipClanUnits) {
                    WeaponPanelScript panel = WeaponPanelScript.Panel(ShipClanArmyContent, index++);
                    pow += Share.ConfigCity.Unit[panel.DescriptionId].Level(w.Level).PvePower * panel.GetCount();
                }
            }
            {
                // empty is true when the ship already carries own or clan units; that shows Title,
                // otherwise RedTitle is shown.
                bool empty = Share.User.Pve.Map.Ship.Units.Count > 0 || Share.User.Pve.Map.Ship.ClanUnits.Count > 0;
                Title.SetActive(empty);
                RedTitle.SetActive(!empty);
            }

            if (_forGems) {
                BaseUnits.text = LangUtils.Lang("PvePicker.BaseForGems");
                ChangeModeButtonText.text = LangUtils.Lang("TroopsForHelp.SendOwn");
                ChangeModeButtonImage.gameObject.SetActive(false);
                MaxCostObject.SetActive(true);
                MaxCost.SetAmount(MaxForGemsCost());
            } else {
                BaseUnits.text = LangUtils.Lang("PvePicker.BaseArmy");
                ChangeModeButtonText.text = LangUtils.Lang("TroopsForHelp.SendForGems");
                ChangeModeButtonImage.gameObject.SetActive(true);
                MaxCostObject.SetActive(false);
            }
            // Aboard plus staged weight of both parts against combined capacity, e.g. 10 aboard +
            // 6 staged + 2 clan over capacities 20 and 5 reads "18/25".
            UnitsCountText.text = string.Format("{0}/{1}", _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight + _movedWeightClan + Share.User.Pve.Map.Ship.ClanUnitsWeight, MaxShipArmy() + MaxShipClanArmy());

            {
                int count = _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight;
                int maxCount = MaxShipArmy();
                // A part below capacity is shown in red, and a full one keeps the label's own
                // colour; e.g. 12 of 20 is red, 20 of 20 is not.
                string color = count >= maxCount ? ColorUtility.ToHtmlStringRGB(ShipUnits.color) : "FF0000";
                ShipUnits.text = LangUtils.Lang("PvePicker.ShipArmy", count, maxCount, color);

                count = _movedWeightClan + Share.User.Pve.Map.Ship.ClanUnitsWeight;
                maxCount = MaxShipClanArmy();
                color = count >= maxCount ? ColorUtility.ToHtmlStringRGB(ClanUnits.color) : "FF0000";
                ClanUnits.text = LangUtils.Lang("PvePicker.ShipClanArmy", count, maxCount, color);

                // Power is shown after integer division by 100, so 1234 shows as 12.
                UnitsPowerText.text = (pow / 100).ToString();

            }

            int count_ = UserLocalData.ArmyPickerVisitCounter();
            // Tutorial arrows appear only on the first visits of players with HQ level 2 or lower,
            // and never in gem mode.
            if (count_ >= 2 || Share.User.HqLevel > 2 || _forGems) {
                MaxButtonArrow.SetActive(false);
                OkButtonArrow.SetActive(false);
                ProduceArrow.SetActive(false);
            } else {
                // The produce arrow needs an empty stock tip, nothing aboard or staged, and the
                // quest check. The Max arrow needs free room and unstaged stock, and it yields to
                // the produce arrow.
                var showProduce = BaseArmyTip.activeSelf && _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight == 0 && QuestsUtils.NeedToLearnHowToProduceArmyForTheFirstFight();
                var showMax = _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight < MaxShipArmy() && (Share.City.Weapons[WeaponType.Unit].Weight - _movedWeight > 0);
                ProduceArrow.SetActive(showProduce);
                MaxButtonArrow.SetActive(showMax && !showProduce);
                OkButtonArrow.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds one part's ship panels by index, reusing pooled panels and re-initialising one
        /// only when its id changed. An entry with staged units gets a minus control that moves
        /// them back on hold. An entry without staged units gets the remove button instead, so
        /// staged and aboard units are never removed together. Panels past the list's end are
        /// pooled.
        /// </summary>
        void PrepareUpperPanel(List<Weapon> units, Transform content, Dictionary<int, int> moved, Action<int, int, int> hold, Action<int, int> release, Action<int> remove, bool clan) {
            int index = 0;
            foreach (Weapon w in units) {
                WeaponPanelScript panel = WeaponPanelScript.Panel(content, index);
                if (panel.DescriptionId != w.DescriptionId) {
                    panel.SetFromWeapon(w);
                }
                int cnt = Count(content, index);
                panel.SetCount(cnt).SetIndex(index);

                panel.SetClan(clan);
                // Clan staging is keyed by id + level * 100, and own staging by id alone.
                if (moved.GetOrDefault(w.DescriptionId + (!clan ? 0 : w.Level * 100), 0) > 0) {
                    panel.EnableMinus();
                    panel.DisableRemove();
                    panel.DisableButton();
                    if (!panel.ThisButton.PressAndHold) {
                        panel.EnablePressAndHold(hold, release, TimeSpan.Zero, false);
                    }
                } else {
                    panel.DisableMinus();
                    panel.EnableRemove();
                    panel.EnableButton(remove);
                    // The remove button has just been set up under a held press, so the flag
                    // swallows that press's click.
                    if (panel.ThisButton.Pressed()) {
                        _skipRemove = true;
                    }
                }
                index++;
            }
            Share.Pools.UiPool.TailChildrenToPool(content, index, true);
        }

        void PrepareShipUnits() {
            PrepareUpperPanel(_shipUnits, ShipArmyContent, _moved, HoldShip, ReleaseShip, OnRemove, false);
        }

        void PrepareShipClanUnits() {
            PrepareUpperPanel(_shipClanUnits, ShipClanArmyContent, _movedClan, HoldShipClan, ReleaseShipClan, OnRemoveClan, true);
        }

        /// <summary>
        /// The first click after a flagged rebuild is ignored; any other removal needs
        /// confirmation.
        /// </summary>
        void OnRemove(int index) {
            if (_skipRemove) {
                _skipRemove = false;
                return;
            }
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("PvePicker.RemoveArmy"), () => {
                RemoveConfirmed(index);
            });
        }

        /// <summary>
        /// The panel is read before its list entry goes, since its id, level and count feed
        /// SinkUnits. Remove is enabled only without staged units, so the panel count equals what
        /// is aboard.
        /// </summary>
        void RemoveConfirmed(int index) {
            WeaponPanelScript panel = WeaponPanelScript.Panel(ShipArmyContent, index);
            _shipUnits.RemoveAt(index);
            Share.Client.Pve.SinkUnits(Share.ConfigCity.Unit[panel.DescriptionId], panel.GetLevel(), panel.GetCount(), false, true);
            PrepareShipUnits();
            PrepareBaseUnits();
            PrepareTexts();
        }

        void OnRemoveClan(int index) {
            if (_skipRemove) {
                _skipRemove = false;
                return;
            }
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("PvePicker.RemoveArmy"), () => {
                RemoveConfirmedClan(index);
            });
        }

        void RemoveConfirmedClan(int index) {
            WeaponPanelScript panel = WeaponPanelScript.Panel(ShipClanArmyContent, index);
            _shipClanUnits.RemoveAt(index);
            Share.Client.Pve.SinkUnits(Share.ConfigCity.Unit[panel.DescriptionId], panel.GetLevel(), panel.GetCount(), true, true);
            PrepareShipClanUnits();
            PrepareBaseUnits();
            PrepareTexts();
        }

        /// <summary>
        /// Rebuilds the lower list for the current mode. It colours the Max button cyan when no
        /// panel is addable, and OnMax treats that colour as a request for a hint. try/finally
        /// clears the guard even if building throws.
        /// </summary>
        void PrepareBaseUnits() {
            if (_inPrepare) return;
            _inPrepare = true;
            try {
                bool hasUnits = false;
                if (_forGems) {
                    BaseArmyGemsObject.SetActive(true);
                    BaseArmyObject.SetActive(false);
                    // Gem panels are rebuilt from scratch each time rather than reused by index.
                    Share.Pools.UiPool.AllChildrenToPool(BaseArmyContentGems, true, false);
                    // Counts unit types with an upgrade level above 0; more than 5 gives the buy
                    // panels a 500 ms hold delay.
                    int unitCount = Share.ConfigCity.Unit.Descriptions.Sum(w => ShareUtils.GetCurrentUpgradeLevel(w) <= 0 ? 0 : 1);
                    foreach (var w in Share.ConfigCity.Unit.Descriptions) {
                        int level = ShareUtils.GetCurrentUpgradeLevel(w);
                        if (level == 0) continue;
                        var item = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3).GetComponent<WeaponPanelScript>();
                        // The index is set to the unit id, so BuyUnitHold receives an id, not a
                        // position.
                        item.Set(w.Type, w.Id, level, true).SetCount(0, false).SetIndex(w.Id);
                        // Same weight and slot tests as CanAddUnitToShip.
                        bool noFreeSpace = Share.User.Pve.Map.Ship.UnitsWeight + _movedWeight + Share.ConfigCity.Unit[w.Id].Weight > MaxShipArmy();
                        noFreeSpace |= _shipUnits.Count >= PveArmyPickerLayer.MaxShipSlots && _shipUnits.All(v => v.DescriptionId != w.Id);
                        if (noFreeSpace) {
                            item.SetState(WeaponPanelState.Inactive);
                        } else {
                            hasUnits = true;
                            var costNullable = Share.User.City.UnitCost(w.Id);
                            item.SetCost(costNullable.Value);
                            item.EnablePressAndHold(BuyUnitHold, BuyUnitRelease, unitCount <= 5 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(500), false);
                        }
                        item.gameObject.transform.SetParent(BaseArmyContentGems, false);
                    }
                    BaseArmyTip.SetActive(false);

                } else {
                    BaseArmyGemsObject.SetActive(false);
                    BaseArmyObject.SetActive(true);
                    WeaponList spriteList = Share.User.City.Weapons[WeaponType.Unit];
                    int prepareIndex = 0;
                    // Produced units come first, then clan units, in one index sequence; Count
                    // relies on this order to tell them apart.
                    foreach (ProducedWeapon uw in spriteList) {
                        hasUnits |= AddToBase(new Weapon(WeaponType.Unit, uw.DescriptionId, Share.User.City.Research.LearnedLevel(WeaponType.Unit, uw.DescriptionId), uw.Count), prepareIndex++, false);
                    }
                    foreach (var uw in _clanUnits) {
                        hasUnits |= AddToBase(uw, prepareIndex++, true);
                    }
                    Share.Pools.UiPool.TailChildrenToPool(BaseArmyContent, prepareIndex, true);
                    // The tip shows only when there is neither produced nor clan stock.
                    BaseArmyTip.SetActive(BaseArmyContent.childCount == 0);
                }
                MaxButtonImage.color = !hasUnits ? Color.cyan : Color.white;
            } finally {
                _inPrepare = false;
            }
        }

        /// <summary>
        /// After a held buy, the lower list is rebuilt once here, since BuyUnit is called with
        /// updateBase false.
        /// </summary>
        private void BuyUnitRelease(int index, int cnt) {
            PrepareBaseUnits();
        }

        /// <summary>
        /// dif is the number of steps since the last callback; buying stops at the first failure.
        /// </summary>
        private void BuyUnitHold(int index, int cnt, int dif) {
            while (dif-- > 0) {
                if (!BuyUnit(index, false)) break;
            }
        }

        /// <summary>
        /// payed adds that many gems to one unit's cost, so MaxForGemsCost can test whether one
        /// more purchase fits after earlier ones.
        /// </summary>
        private bool CanPay(int id, int payed = 0) {
            var cost = Share.User.City.UnitCost(id).Value;
            if (payed != 0) cost += new Cost(ResourceId.Gems, payed);
            return Share.City.Resources.CanPay(cost);
        }

        /// <summary>
        /// Buys one unit of id straight onto the ship. Without enough resources, it shows the
        /// not-enough dialog, whose callback retries with updateBase true, and returns false. The
        /// load is sent first with its last flag false, and only on Success is it sent again with
        /// true and the local list updated. Returns true only when the unit was added and no base
        /// rebuild was needed.
        /// </summary>
        private bool BuyUnit(int id, bool updateBase) {
            if (!CanPay(id)) {
                MessageBoxLayer.ShowNotEnough(Share.User.City.UnitCost(id).Value, () => {
                    BuyUnit(id, true);
                });
                return false;
            }

            bool canAdd = CanAddUnitToShip(id, -1);
            if (canAdd) {
                var units = new Weapon[] { new Weapon { Type = WeaponType.Unit, DescriptionId = id, Count = 1, Level = ShareUtils.GetCurrentUpgradeLevel(Share.ConfigCity.GetWeaponDescription(WeaponType.Unit, id)) } };
                if (Share.Client.Pve.LoadUnits(units.ToArray(), new Weapon[] { }, true, false) == PveReply.Success) {
                    Share.Client.Pve.LoadUnits(units.ToArray(), new Weapon[] { }, true, true);
                    AddUnits(_shipUnits, id, 1, units[0].Level);
                } else {
                    updateBase = true;
                }
            } else {
                updateBase = true;
            }
            PrepareShipUnits();
            PrepareTexts();
            if (updateBase) PrepareBaseUnits();
            return !updateBase;
        }

        /// <summary>
        /// Sets up the lower panel at index with its remaining count and makes it holdable only if
        /// one more of it fits, returning that result. The hold delay is 300 ms when more than 5
        /// produced types exist.
        /// </summary>
        private bool AddToBase(Weapon w, int index, bool clan) {
            WeaponList spriteList = Share.User.City.Weapons[WeaponType.Unit];

            WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, index);
            if (panel.DescriptionId != w.DescriptionId) {
                panel.SetFromWeapon(w);
            }
            panel.SetClan(clan);
            panel.SetCount(Count(BaseArmyContent, index)).SetIndex(index);
            bool areNotEnough = false;
            if (clan) {
                areNotEnough = !CanAddUnitToClanShip(w.DescriptionId, w.Level, panel.GetCount());
            } else {
                areNotEnough = !CanAddUnitToShip(w.DescriptionId, panel.GetCount());
            }
            if (areNotEnough) {
                panel.SetState(WeaponPanelState.Inactive);
                panel.DisablePressAndHold();
            } else {
                // A panel that is already holdable is not set up again.
                if (!panel.ThisButton.PressAndHold) {
                    panel.SetState(WeaponPanelState.Active);
                    panel.EnablePressAndHold(HoldBase, ReleaseBase, spriteList.Count <= 5 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(300), false);
                }
            }

            return !areNotEnough;
        }

        /// <summary>
        /// cntLeft is remaining stock: 0 refuses, and any other value, such as -1 for gem buys,
        /// leaves the decision to room and slots. E.g. capacity 20, 12 aboard, 5 staged, unit
        /// weight 4: 21 &gt; 20, so there is no room.
        /// </summary>
        private bool CanAddUnitToShip(int id, int cntLeft) {
            if (cntLeft == 0) return false;
            bool noFreeSpace = false;
            {
                PveShip ship = Share.User.Pve.Map.Ship;
                noFreeSpace |= ship.UnitsWeight + _movedWeight + Share.ConfigCity.Unit[id].Weight > MaxShipArmy();
                noFreeSpace |= _shipUnits.Count >= PveArmyPickerLayer.MaxShipSlots && _shipUnits.All(v => v.DescriptionId != id);
            }
            return !noFreeSpace;
        }

        /// <summary>
        /// Clan version, where slots count distinct id and level pairs, so the same id at another
        /// level needs a free slot.
        /// </summary>
        private bool CanAddUnitToClanShip(int id, int level, int cntLeft) {
            if (cntLeft == 0) return false;
            bool noFreeSpace = false;
            {
                PveShip ship = Share.User.Pve.Map.Ship;
                noFreeSpace |= ship.ClanUnitsWeight + _movedWeightClan + Share.ConfigCity.Unit[id].Weight > MaxShipClanArmy();
                noFreeSpace |= _shipClanUnits.Count >= PveArmyPickerLayer.MaxClanSlots && _shipClanUnits.All(v => v.DescriptionId != id || v.Level != level);
            }
            return !noFreeSpace;
        }

        /// <summary>
        /// Base panels show stock minus staged, and ship panels show aboard plus staged. E.g. 10
        /// produced with 4 staged shows 6 below, and with 2 aboard it shows 6 above. Indexes past
        /// the produced list map into _clanUnits, and other parents give 0.
        /// </summary>
        private int Count(Transform parent, int index) {
            int count = 0;
            if (parent == BaseArmyContent) {
                int baseCount = Share.User.City.Weapons[WeaponType.Unit].Count;
                if (index < baseCount) {
                    var uw = Share.User.City.Weapons[WeaponType.Unit][index];
                    count = uw.Count - _moved.GetOrDefault(uw.DescriptionId, 0);
                } else {
                    int clanIndex = index - baseCount;
                    var w = _clanUnits[clanIndex];
                    count = w.Count - _movedClan.GetOrDefault(w.DescriptionId + w.Level * 100, 0);
                }
            }
            if (parent == ShipClanArmyContent) {
                var w = _shipClanUnits[index];
                count = w.Count + _movedClan.GetOrDefault(w.DescriptionId + w.Level * 100, 0);
            }
            if (parent == ShipArmyContent) {
                Weapon w = _shipUnits[index];
                count = w.Count + _moved.GetOrDefault(w.DescriptionId, 0);
            }
            return count;
        }

        /// <summary>
        /// The release handlers are empty because holds apply their changes step by step.
        /// </summary>
        private void ReleaseBase(int index, int cnt) {
        }
        private void ReleaseShip(int index, int cnt) {
        }
        private void ReleaseShipClan(int index, int cnt) {
        }

        /// <summary>
        /// Moves dif units from the held base panel to the ship, capped at what is left, and forces
        /// the press off when the cap is reached. Clan panels go to the clan part at their own
        /// level.
        /// </summary>
        private void HoldBase(int index, int cnt, int dif) {
            int move = Count(BaseArmyContent, index);
            if (move == 0) {
                return;
            }
            WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, index);
            if (dif >= move) {
                dif = move;
                panel.ThisButton.ForceRelease();
            }
            int descId = panel.DescriptionId;
            if (panel.IsClan()) {
                UnitToClanShip(descId, panel.GetLevel(), dif);
                PrepareShipClanUnits();
            } else {
                UnitToShip(descId, panel.GetLevel(), dif);
                PrepareShipUnits();
            }
            PrepareBaseUnits();
            PrepareTexts();
        }

        /// <summary>
        /// A zero-count placeholder makes the type appear on the ship, while the staged amount and
        /// weight are tracked separately until OnOk.
        /// </summary>
        void UnitToShip(int id, int level, int cnt) {
            if (NoUnits(_shipUnits, id, 0)) _shipUnits.Add(new Weapon(WeaponType.Unit, id, level, 0));
            _moved.Increase(id, cnt);
            _movedWeight += cnt * Share.ConfigCity.WeaponWeight(WeaponType.Unit, id);
        }
        void UnitToClanShip(int id, int level, int cnt) {
            if (NoUnits(_shipClanUnits, id, level)) _shipClanUnits.Add(new Weapon(WeaponType.Unit, id, level, 0));
            _movedClan.Increase(id + level * 100, cnt);
            _movedWeightClan += cnt * Share.ConfigCity.WeaponWeight(WeaponType.Unit, id);
        }

        /// <summary>
        /// Level 0 matches any level of the id; UnitToShip passes 0, so own units match by id
        /// alone.
        /// </summary>
        private bool NoUnits(List<Weapon> u, int descId, int level) {
            for (int j = 0; j < u.Count; j++) {
                Weapon w = u[j];
                if (w.DescriptionId == descId) {
                    if (level != 0 && u[j].Level != level) continue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds cnt to the first entry with this id, keeping its level; if there is none, a
        /// one-unit entry at levelToAdd is appended to _shipUnits.
        /// </summary>
        private void AddUnits(List<Weapon> u, int id, int cnt, int levelToAdd) {
            for (int j = 0; j < u.Count; j++) {
                Weapon w = u[j];
                if (w.DescriptionId == id) {
                    u[j] = new Weapon(u[j].Type, id, u[j].Level, u[j].Count + cnt);
                    return;
                }
            }
            _shipUnits.Add(new Weapon(WeaponType.Unit, id, levelToAdd, 1));
        }

        /// <summary>
        /// Moves staged units back to storage, at most what is staged for the id. When all are
        /// withdrawn, a placeholder with no real units is removed. Otherwise the flag keeps the
        /// still-held press from opening remove on the panel, which now shows the remove button.
        /// </summary>
        private void HoldShip(int index, int cnt, int dif) {
            int move = _moved.GetOrDefault(_shipUnits[index].DescriptionId, 0);
            if (move == 0) {
                return;
            }
            WeaponPanelScript panel = WeaponPanelScript.Panel(ShipArmyContent, index);
            if (dif >= move) {
                dif = move;
                if (_shipUnits[index].Count == 0) {
                    _shipUnits.RemoveAt(index);
                } else {
                    if (panel.ThisButton.Pressed()) {
                        _skipRemove = true;
                    }
                }
                panel.ThisButton.ForceRelease();
            }
            int descId = panel.DescriptionId;
            _moved.Increase(descId, -dif);
            _movedWeight -= dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, descId);

            PrepareShipUnits();
            PrepareBaseUnits();
            PrepareTexts();
        }

        private void HoldShipClan(int index, int cnt, int dif) {
            // Composite key, as in _movedClan.
            int descLevel = _shipClanUnits[index].DescriptionId + _shipClanUnits[index].Level * 100;
            int move = _movedClan.GetOrDefault(descLevel, 0);
            if (move == 0) {
                return;
            }
            WeaponPanelScript panel = WeaponPanelScript.Panel(ShipClanArmyContent, index);
            if (dif >= move) {
                dif = move;
                if (_shipClanUnits[index].Count == 0) {
                    _shipClanUnits.RemoveAt(index);
                } else {
                    if (panel.ThisButton.Pressed()) {
                        _skipRemove = true;
                    }
                }
                panel.ThisButton.ForceRelease();
            }
            _movedClan.Increase(descLevel, -dif);
            _movedWeightClan -= dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, panel.DescriptionId);

            PrepareShipClanUnits();
            PrepareBaseUnits();
            PrepareTexts();
        }

        public void OnProduce() {
            StartPvp.EnterBarracks();
        }

        /// <summary>
        /// Sets the OK label from a localisation key and the callback run after OnOk; returns this
        /// for chaining.
        /// </summary>
        public PveArmyPickerLayer Set(Action onOk, string okLangKey) {
            OkButtonText.text = LangUtils.Lang(okLangKey);
            _onOk = onOk;
            return this;
        }

        /// <summary>
        /// Toggling the mode keeps staged moves; only the lower list and texts change.
        /// </summary>
        public void OnChangeMode() {
            _forGems = !_forGems;
            PrepareBaseUnits();
            PrepareTexts();
        }

        /// <summary>
        /// Prices the greedy gem fill without keeping it. It stages units through UnitToShip while
        /// room remains and CanPay with the running total succeeds, adding each cost to result,
        /// then restores _moved, _movedWeight and _shipUnits from snapshots. CanAddUnitToShip reads
        /// those fields, so the trial needs them live.
        /// </summary>
        int MaxForGemsCost() {
            int result = 0;

            // Types with an upgrade level above 0 for which IsKamikadzee is false.
            var all = Share.ConfigCity.Unit.Descriptions
                    .Select(u => new Weapon(WeaponType.Unit, u.Id, ShareUtils.GetCurrentUpgradeLevel(u), 1))
                    .Where(w => w.Level > 0 && !ShareUtils.UnitDescription(w).IsKamikadzee())
                    .ToArray();
            // Sorted descending by PvE power per weight, so the best value per unit of capacity is
            // filled first.
            Array.Sort(all, (u1, u2) => {
                return ShareUtils.UnitDescription(u2).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u2))) - ShareUtils.UnitDescription(u1).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u1)));
            });

            var pieces = new Dictionary<int, int>(_moved);
            int piecesWeight = _movedWeight;
            var units = new List<Weapon>(_shipUnits);

            for (int i = 0; i < all.Length; i++) {
                Weapon w = all[i];
                while (CanAddUnitToShip(w.DescriptionId, -1) && CanPay(w.DescriptionId, result)) {
                    result += Share.User.City.UnitCost(w.DescriptionId).Value.Value;
                    UnitToShip(w.DescriptionId, ShareUtils.LearnedLevel(ShareUtils.UnitDescription(w)), 1);
                }
            }
            _moved = pieces;
            _movedWeight = piecesWeight;
            _shipUnits = units;

            return result;
        }

        /// <summary>
        /// Fills the ship greedily by power per weight: it buys in gem mode and stages stored units
        /// otherwise. Then, in both modes, it stages clan units into the clan part and rebuilds
        /// everything.
        /// </summary>
        public void OnMax() {
            if (MaxButtonImage.color == Color.cyan) MessageBoxLayer.Warning(LangUtils.Lang("PvePicker.MaxTroopsButtonHint"), true);

            if (_forGems) {
                Weapon[] all = Share.ConfigCity.Unit.Descriptions
                    .Select(u => new Weapon(WeaponType.Unit, u.Id, ShareUtils.GetCurrentUpgradeLevel(u), 1))
                    .Where(w => w.Level > 0 && !ShareUtils.UnitDescription(w).IsKamikadzee())
                    .ToArray();
                Array.Sort(all, (u1, u2) => {
                    return ShareUtils.UnitDescription(u2).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u2))) - ShareUtils.UnitDescription(u1).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u1)));
                });
                for (int i = 0; i < all.Length; i++) {
                    Weapon w = all[i];
                    while (CanAddUnitToShip(w.DescriptionId, -1) && CanPay(w.DescriptionId)) {
                        // A failed BuyUnit, e.g. a rejected load, ends this type.
                        if (!BuyUnit(w.DescriptionId, false)) break;
                    }
                }

            } else {
                ProducedWeapon[] units = _baseUnits.ToArray();
                Array.Sort(units, (u1, u2) => {
                    return ShareUtils.UnitDescription(u2).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u2))) - ShareUtils.UnitDescription(u1).PvePowerPerWeight(ShareUtils.LearnedLevel(ShareUtils.UnitDescription(u1)));
                });
                for (int i = 0; i < units.Length; i++) {
                    var w = units[i];
                    // Remaining stock is the produced count minus staged, so the loop stops at 0
                    // or when room or slots run out.
                    while (CanAddUnitToShip(w.DescriptionId, w.Count - _moved.GetOrDefault(w.DescriptionId, 0))) {
                        UnitToShip(w.DescriptionId, ShareUtils.LearnedLevel(ShareUtils.UnitDescription(w)), 1);
                    }
                }
            }

            var clanUnits = _clanUnits.ToArray();
            Array.Sort(clanUnits, (u1, u2) => {
                return ShareUtils.UnitDescription(u2).PvePowerPerWeight(u2.Level) - ShareUtils.UnitDescription(u1).PvePowerPerWeight(u1.Level);
            });
            for (int i = 0; i < clanUnits.Length; i++) {
                var w = clanUnits[i];
                while (CanAddUnitToClanShip(w.DescriptionId, w.Level, w.Count - _movedClan.GetOrDefault(w.DescriptionId + 100 * w.Level, 0))) {
                    UnitToClanShip(w.DescriptionId, w.Level, 1);
                }
            }

            PrepareShipUnits();
            PrepareShipClanUnits();
            PrepareBaseUnits();
            PrepareTexts();
        }
    }
}
