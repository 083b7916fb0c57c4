/*
 * Shows every factory-produced unit with a checkbox marking whether the user has made it a reserve
 * priority. Panels are built on the first Show and stay under UnitsContent afterwards. Priorities
 * are kept as one bitmask in which each unit has a bit from ClanWarStatus.PriorityBit. A click
 * flips that unit's bit and sends the new mask through the clan client.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar
{
	using BelriNex.Unity.Game.Common;
	using Model.Clan;
	using Model.Config;
	using UnityEngine;
	using global::Unity.Localization;

    public class ClanWarsReservePreferenceScript : MonoBehaviour
    {
        public Transform UnitsContent;

        public void Show()
        {
            // Panels are created only while the container is empty, so later shows reuse them as
            // they were left.
            if (UnitsContent.childCount == 0)
                CreateUnits();
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void CreateUnits()
        {
			Config config = Share.ConfigCity;
			UnitDescription[] descriptions = config.Unit.Descriptions;
            int factory = Share.ConfigCity.Building[SpecialBuilding.Factory].Id;
            int index = 0;
            foreach (UnitDescription unit in descriptions)
            {
                if (unit.Producer != factory) continue;
                
            
                GameObject o = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
                WeaponPanelScript panel = o.GetComponent<WeaponPanelScript>();
                // The index set here is what OnUnitClicked receives back to find the panel under
                // UnitsContent.
                panel.Set(unit.Type, unit.Id, 1, false).SetIndex(index++).EnableButton(OnUnitClicked);
                if (ClanWarClientUtils.AppropriateTypeForReserve(unit.Id))
                {
                    panel.SetState(WeaponPanelState.Active);
                    panel.EnableCheckBox().SetChecked(IsUnitPrioritized(unit.Id));
                }
                else
                {
                    panel.SetState(WeaponPanelState.Inactive);
                    panel.DisableCheckBox();
                }
                o.transform.SetParent(UnitsContent, false);
            }
        }

        private bool IsUnitPrioritized(int id)
        {
            // A unit counts as prioritized when its bit is set in the user's mask.
            return (ClanWarStatus.PriorityBit(id) & Share.User.ClanReservePriorities) > 0;
        }

        private void OnUnitClicked(int index)
        {
            WeaponPanelScript panel = WeaponPanelScript.Panel(UnitsContent, index);
            int id = panel.DescriptionId;
            if (!ClanWarClientUtils.AppropriateTypeForReserve(id))
            {
                MessageBoxLayer.Warning("ClanWar.Reserve.Warning.InappropriateType".Lang(), true);
                return;
            }
            
            // XOR flips only this unit's bit and leaves the other priorities unchanged. The
            // checkbox is then read back from the user's mask.
            Share.Client.Clan.ChangeReservePriorities(Share.User.ClanReservePriorities ^ ClanWarStatus.PriorityBit(id));
            panel.SetChecked(IsUnitPrioritized(id));
        }
    }
}
