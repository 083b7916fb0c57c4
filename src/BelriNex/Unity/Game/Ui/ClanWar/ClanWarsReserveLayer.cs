/*
 * Lets the player move units from the city base into the clan's war reserve before a war starts.
 * Base units appear as press-and-hold panels. Each hold step sends units one at a time, making a
 * checking call before the committing call, and mirrors each send into a local reserve array kept
 * in sorted display order. That array is re-synced from the clan war status on entry and on every
 * status change. The layer closes itself once the status carries a valid war id. Clan bunker
 * capacity decides which base units are usable and whether the reset button with its cost is
 * enabled.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar
{
	using System;
	using BelriNex.Unity.Game.Common;
	using global::Common.Nexus;
	using Home;
	using static global::BelriNex.Model.User.Layout;
	using Model.Clan;
	using Model.Config;
	using Model.Types;
	using Model.User;
	using System.Linq;
	using TMPro;
	using UnityEngine;
	using global::Unity.Localization;

	public class ClanWarsReserveLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI DonatedTroops;
        public CostButton DonateMoreButton;

        //base
        public GameObject BaseArmyTip;
        public Transform BaseArmyContent;

        //reserve
        public GameObject ReservedArmyTip;
        public TextMeshProUGUI ReservedTroops;
        public Transform ReservedArmyContent;

        //preferences
        public ClanWarsReservePreferenceScript PrefsPanel;

        /// <summary>
        /// Unit capacity of the clan bunker, or -1 when there is no bunker or it is at level 0.
        /// </summary>
        private int _donationLimit;
        /// <summary>
        /// Re-entry guards: a call to a Prepare method made while that same method is already
        /// running returns at once.
        /// </summary>
        private bool _inPrepareReserve;
        private bool _inPrepareBase;
        /// <summary>
        /// Client copy of the reserve. It is replaced from the war status in SyncLocalReserve and
        /// extended on each send in AddToLocalReserve, so the reserved list shows a send right
        /// away.
        /// </summary>
        private Weapon[] _localReserve;

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            // Each subscription here is removed in OnExitSceneStack. The reserve is synced before
            // the panels are built from it.
            Share.User.City.Weapons.Changed += BaseUnitsChanged;
            Share.User.City.Research.Researched += BaseUnitsResearched;
			Share.City.Buildings.Changed += OnBuildingChanged;
            Share.Client.Clan.WarStatusChanged += OnClanWarStatusChanged;
            Header.SetClose(Scene.Close);
            SyncLocalReserve();
            PrepareReserveUnits();
            PrepareBaseUnits();
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            ClosePrefs();
            Share.User.City.Weapons.Changed -= BaseUnitsChanged;
            Share.User.City.Research.Researched -= BaseUnitsResearched;
			Share.City.Buildings.Changed -= OnBuildingChanged;
            Share.Client.Clan.WarStatusChanged -= OnClanWarStatusChanged;
            // Panels go back to the UI pool so the next entry can reuse them.
            Share.Pools.UiPool.AllChildrenToPool(BaseArmyContent);
            Share.Pools.UiPool.AllChildrenToPool(ReservedArmyContent);
        }

        public override void OnSceneActivated()
        {
            base.OnSceneActivated();
            // A war may have started while another scene was on top.
            if (IsWarGoing())
                Scene.Close();
        }

        private void OnClanWarStatusChanged(ClanWarStatus obj)
        {
            if (IsWarGoing())
            {
                Scene.Close();
                return;
            }
            SyncLocalReserve();
            PrepareReserveUnits();
        }

        private bool IsWarGoing()
        {
            ClanWarStatus status = Share.Client == null || Share.Client.Clan == null ? null : Share.Client.Clan.War;
            return status != null && status.Id.Valid;
        }
        
        private void SyncLocalReserve()
        {
            ClanWarStatus status = Share.Client.Clan.War;
            if (status != null)
            {
                Weapon[] serverReserve = status.Reserve;
                // An empty or missing server reserve clears the local copy.
                if (serverReserve == null || serverReserve.Length == 0)
                {
                    _localReserve = null;
                    return;
                }
                if (_localReserve == null)
                {
                    // The first sync stores serverReserve.Copy() instead of the server array
                    // itself. Later syncs resize the local array to the server length and copy the
                    // elements over it.
                    _localReserve = serverReserve.Copy();
                    return;
                }
                if (serverReserve.Length != _localReserve.Length)
                    Array.Resize(ref _localReserve, serverReserve.Length);
                Array.Copy(serverReserve, _localReserve, serverReserve.Length);
            }
        }

        private void UpdateDonationLimit()
        {
			ClanBunkerBuilding bunker = Share.City.Buildings.ClanBunker();
			_donationLimit = bunker == null || bunker.Level == 0 ? -1 : bunker.ClanBunkerLevelDescription.UnitCapacity;
		}

        private void OnBuildingChanged(Building building, BuildingChangeReason reason)
        {
            // Only a newly constructed clan bunker is handled, since it changes the capacity that
            // PrepareBaseUnits reads.
            if (building.Description.SpecialType == SpecialBuilding.ClanBunker && reason == BuildingChangeReason.Constructed)
                PrepareBaseUnits();
        }

        private void BaseUnitsChanged()
        {
            PrepareBaseUnits();
        }

        private void BaseUnitsResearched(WeaponType arg1, int arg2, int arg3)
        {
            PrepareBaseUnits();
        }

        public void ResetDonatedUnitsValue()
        {
            // Called first with false and, only if that returns Success, again with true. The base
            // list is rebuilt either way.
            if (Share.Client.Clan.ResetSendToClanReserve(false) == ChangeCityReply.Success)
                Share.Client.Clan.ResetSendToClanReserve(true);
            PrepareBaseUnits();
        }

        public void ProduceButtonClick()
        {
            ShareUtils.Push(Share.PrimaryScenes.ArmyScene.Overview());
        }

        public void PrefsButtonClick()
        {
            PrefsPanel.Show();
        }

        public void ClosePrefs()
        {
            PrefsPanel.Hide();
        }

        private void PrepareReserveUnits()
        {
            if (_inPrepareReserve) return; _inPrepareReserve = true;
            // The label counts the weight of the local copy, so it includes units added locally
            // since the last sync.
            ReservedTroops.text = "ClanWar.Reserve.ReservedTroops".Lang(CalcCurrentReserveWeight());
            try
            {
                if (_localReserve != null)
                {
                    int index = 0;
                    
                    foreach (Weapon weapon in _localReserve)
                        AddToReserve(weapon, index++);
                    // Panels past the last index written go back to the pool, so a shorter reserve
                    // leaves no leftover entries.
                    Share.Pools.UiPool.TailChildrenToPool(ReservedArmyContent, index);
                    ReservedArmyTip.SetActive(ReservedArmyContent.childCount == 0);
                }
            }
            finally
            {
                _inPrepareReserve = false;
            }
        }

        private void PrepareBaseUnits()
        {
            if (_inPrepareBase) return; _inPrepareBase = true;
            UpdateDonationLimit();
            int sent = Share.City.Weapons.SentToClanReserve;
            // When sent is at or above the limit the label keeps its own colour, otherwise it uses
            // red. With no bunker the limit is -1, so the label's own colour is used.
            string color = sent >= _donationLimit ? ColorUtility.ToHtmlStringRGB(DonatedTroops.color) : "FF0000";
            DonatedTroops.text = "ClanWar.Reserve.SentTroops".Lang(color, sent, _donationLimit);
            
            // Starts true and is ANDed with each unit's weight check, so it stays true only if
            // every base unit still fits the remaining capacity.
            bool firstNotNull = true;
            try
            {
                var cityUnits = Share.User.City.Weapons[WeaponType.Unit];
                int index = 0;
                foreach (ProducedWeapon unit in cityUnits)
                {
                    // Units are listed at their current upgrade level, at least 1. The panel index
                    // equals the unit's position in the city unit list, which HoldBase relies on.
                    firstNotNull &= AddToBase(new Weapon(WeaponType.Unit, unit.DescriptionId, Math.Max(1, Share.User.City.GetCurrentUpgradeLevel(Share.ConfigCity.GetWeaponDescription(WeaponType.Unit, unit.DescriptionId))), unit.Count), index++);
                }
   
                Share.Pools.UiPool.TailChildrenToPool(BaseArmyContent, index);
                BaseArmyTip.SetActive(BaseArmyContent.childCount == 0);
            }
            finally
            {
                _inPrepareBase = false;
            }
            DonateMoreButton.Set(Share.City.Weapons.ImmediateSendToReserveCost(), ResetDonatedUnitsValue);
            // The reset button is disabled when there are no base units or when every unit still
            // fits. It is enabled only when at least one unit is too heavy for what remains.
            // Example: limit 50, sent 45, units of weight 3 and 8 leave it enabled.
            DonateMoreButton.SetDisabled(BaseArmyContent.childCount == 0 ? true : firstNotNull, null);
        }

        private void AddToReserve(Weapon w, int index)
        {
            WeaponPanelScript panel = WeaponPanelScript.ProducePanel(ReservedArmyContent, index);

            // A pooled panel is set up again only when its unit or level differs, so a matching
            // reused panel skips the full Set.
            if (panel.DescriptionId != w.DescriptionId || panel.GetLevel() != w.Level)
                panel.Set(w.Type, w.DescriptionId, w.Level, w.Level > 0);
            panel.SetCount(w.Count).SetIndex(index).SetClan(true);
            panel.SetState(WeaponPanelState.Active);
            panel.DisablePressAndHold();
        }

        private bool AddToBase(Weapon w, int index)
        {
            WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, index);
            // Unlike AddToReserve, only the unit id is compared before the panel is set up again.
            if (panel.DescriptionId != w.DescriptionId)
                panel.Set(w.Type, w.DescriptionId, w.Level, w.Level > 0);
            panel.SetCount(w.Count).SetIndex(index);

            bool appropriateType = ClanWarClientUtils.AppropriateTypeForReserve(w.DescriptionId);
            bool appropriateWeight = AppropriateWeightForReserve(w.DescriptionId);
            bool inactive = !appropriateType || !appropriateWeight;

            // Handlers are attached only if the panel has none yet, so a reused panel is not
            // registered twice.
            if (!panel.ThisButton.PressAndHold)
                panel.EnablePressAndHold(HoldBase, ReleaseBase, TimeSpan.FromMilliseconds(300));
            if (inactive)
            {
                // Forcing a release ends any hold in progress on a unit that has just become
                // unusable.
                panel.ThisButton.ForceRelease();
                panel.SetState(WeaponPanelState.Inactive);
            }
            else
                panel.SetState(WeaponPanelState.Active);
            // Only the weight result is returned, and PrepareBaseUnits uses it to decide the reset
            // button state.
            return appropriateWeight;
        }

        private void ShowInactivityReason(WeaponPanelScript panel)
        {
            int id = panel.DescriptionId;
            if (!ClanWarClientUtils.AppropriateTypeForReserve(id))
                MessageBoxLayer.Warning("ClanWar.Reserve.Warning.InappropriateType".Lang(), true);
            else if (!AppropriateWeightForReserve(id))
                MessageBoxLayer.Warning("ClanWar.Reserve.SendTroopsLimit".Lang(), true);
        }

        private void ReleaseBase(int arg1, int arg2)
        {
        }

        /// <summary>
        /// index is the panel's position and equals the unit's position in the city list. dif is
        /// the number of units this hold step tries to send.
        /// </summary>
        private void HoldBase(int index, int cnt, int dif)
        {
            ProducedWeapon d = Share.User.City.Weapons[WeaponType.Unit][index];
            int count = d.Count;
            if (count == 0) return;
            WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, @index);
            // A hold on an unusable unit is stopped, and the reason is shown instead.
            if (panel.State == WeaponPanelState.Inactive)
            {
                panel.ThisButton.ForceRelease();
                ShowInactivityReason(panel);
                return;
            }
            // A request for at least all remaining units is capped at the count and ends the hold.
            // Example: with 3 units left and dif 5, 3 are sent.
            if (dif >= count)
            {
                dif = count;
                panel.ThisButton.ForceRelease();
            }
            for (; dif > 0; dif--)
            {
                // Units are sent one per call, and the first refused send ends both the hold and
                // the loop.
                if (!SendToReserve(new Weapon(panel.Type, panel.DescriptionId, panel.GetLevel())))
                {
                    panel.ThisButton.ForceRelease();
                    break;
                }
            }
            // Both lists are rebuilt after all sends so that counts, capacity and reserve weight
            // agree.
            PrepareBaseUnits();
            PrepareReserveUnits();
        }

        private bool SendToReserve(Weapon w)
        {
            // The call with false is checked first. The local copy changes only after it returns
            // Success, and before the call with true.
            if (Share.Client.Clan.SendToClanReserve(w.DescriptionId, false) != ChangeCityReply.Success)
                return false;
            AddToLocalReserve(w);
            Share.Client.Clan.SendToClanReserve(w.DescriptionId, true);
            return true;
        }

        private void AddToLocalReserve(Weapon weapon)
        {
            Config config = Share.User.Config;
            // The reserve is kept ordered by UnitLevelCost descending, then DescriptionId
            // descending, then level descending.
            int newLevelOfAdding = config.UnitLevelCost(weapon.DescriptionId, weapon.Level);
            if (_localReserve == null)
            {
                _localReserve = new Weapon[] { weapon };
                return;
            }
            
            bool inserted = false;

            for (int i = 0; i < _localReserve.Length; ++i)
            {
                Weapon cw = _localReserve[i];
                // When the same unit at the same level is already present, the counts are merged
                // instead of adding a new entry.
                if (weapon.DescriptionId == cw.DescriptionId && weapon.Level == cw.Level)
                {
                    _localReserve[i].Count += weapon.Count;
                    inserted = true;
                    break;
                }
                int currentLevel = config.UnitLevelCost(cw.DescriptionId, cw.Level);
                // Inserting before the first entry that ranks lower keeps the order. Example: with
                // entries costing 10 and 5, a new unit costing 7 goes in at index 1.
                if (newLevelOfAdding > currentLevel ||
                    (newLevelOfAdding == currentLevel &&
                     (weapon.DescriptionId > cw.DescriptionId || 
                      (weapon.DescriptionId == cw.DescriptionId && weapon.Level > cw.Level))))
                {
                    ArrayUtils.Insert(ref _localReserve, i, weapon);
                    inserted = true;
                    break;
                }
            }

            // Nothing ranks lower, so the unit is appended at the end.
            if (!inserted)
                ArrayUtils.Add(ref _localReserve, weapon);
        }

        private bool AppropriateWeightForReserve(int descriptionId)
        {
            Config config = Share.ConfigCity;
            UnitDescription unit = config.Unit[descriptionId];
            // Example: a limit of 50 with 45 already sent leaves 5, so a unit of weight 5 fits and
            // one of weight 6 does not.
            return Share.ConfigCity.Unit[descriptionId].Weight <= _donationLimit - Share.City.Weapons.SentToClanReserve;
        }

        public int CalcCurrentReserveWeight()
        {
            int weight = 0;
            if (_localReserve != null)
                foreach (Weapon w in _localReserve)
                    weight += w.Count*Share.ConfigCity.WeaponWeight(w.Type, w.DescriptionId);
            return weight;
        }
    }
}
