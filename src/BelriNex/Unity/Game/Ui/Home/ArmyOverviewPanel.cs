/*
 * Shows the city's produced units, spells and clan units as pooled panels with
 * weight-versus-capacity texts, and lets the player mark panels for removal before confirming.
 * Each panel carries an integer index that encodes both kind and identity. Unit ids are used as
 * they are, spell ids are offset by MaxUnitId, and clan units become FirstClanUnitId + id +
 * LevelMultiplier × level. Marks made in edit mode build up in _removedCounts and
 * _removedWeaponsWeights and only change the display until confirmation sends destroy calls;
 * cancelling edit mode discards them. While enabled, the panel rebuilds on every city weapon
 * change and polls the clan request timer once a second.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ArmyOverviewPanel : MonoBehaviour
    {
        public TextMeshProUGUI TroopsCount;
        public Transform Troops;
        public TextMeshProUGUI ClanTroopsCount;
        public Transform ClanTroops;
        
        public GameObject WaitForRequestTimeoutBlock;
        public GameObject RequestButton;
        public CountDownTimerScript RequestTimeLeft;
        public ResourceAmount RequestCost;
        
        public TextMeshProUGUI SpellsCount;
        public Transform Spells;
        
        public TextMeshProUGUI HeroesCount;
        public Transform Heroes;
        
        public GameObject ConfirmEditButton;
        public Toggle EditArmyToggle;
        public TextMeshProUGUI EditArmyToggleText;

        /// <summary>
        /// Encoding bounds: spell indices stay below FirstClanUnitId only while spell ids are under
        /// 10000. Clan indices decode correctly only while ids are under LevelMultiplier. For
        /// example, clan unit id 7 at level 3 encodes to 20307 and decodes back to id 7, level 3.
        /// </summary>
        private const int MaxUnitId = 10000;
        private const int FirstClanUnitId = 20000;
        private const int LevelMultiplier = 100;

        /// <summary>
        /// Real-time deadline for the next request-button refresh.
        /// </summary>
        private float _updTime;
        
        /// <summary>
        /// Pending removal counts, keyed by panel index.
        /// </summary>
        private readonly Dictionary<int, int> _removedCounts = new Dictionary<int, int>();
        /// <summary>
        /// Pending removed weight per group, with slot chosen by index / MaxUnitId: 0 for units, 1
        /// for spells, and 2 for clan indices from 20000 to 29999.
        /// </summary>
        private readonly int[] _removedWeaponsWeights = new int[3];

        /// <summary>
        /// Called by ArmyLayer each time the summary tab is shown. Clears edit mode and pending
        /// removals, then rebuilds every panel.
        /// </summary>
        public void InitPanel()
        {
            ConfirmEditButton.SetActive(false);
            EditArmyToggle.isOn = false;
            EditArmyToggleText.text = LangUtils.Lang("ArmyOverview.EditArmy");
            
            Share.Pools.UiPool.AllChildrenToPool(Troops, true);
            Share.Pools.UiPool.AllChildrenToPool(Spells, true);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops, true);
            _removedCounts.Clear();
            _removedWeaponsWeights.Fill(0);

            UpdateRequestButton();
            UpdatePanel();
        }

        internal void OnExitSceneStack()
        {
            Share.Pools.UiPool.AllChildrenToPool(Troops, true);
            Share.Pools.UiPool.AllChildrenToPool(Spells, true);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops, true);
        }
        
        private void UpdatePanel()
        {
            UpdateButtons();
            UpdateTexts();
        }

        /// <summary>
        /// Returns all panels to the pool and recreates them with pending removals subtracted,
        /// skipping those left at zero. cnt counts every weapon entry, including fully marked ones,
        /// so the edit toggle stays interactable while edits are pending.
        /// </summary>
        private void UpdateButtons()
        {
            Share.Pools.UiPool.AllChildrenToPool(Troops, true);
            Share.Pools.UiPool.AllChildrenToPool(Spells, true);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops, true);

            var cnt = 0;

            foreach (var pw in Share.City.Weapons[WeaponType.Unit])
            {
                cnt++;

                // For example, a stack of 12 with 5 marked for removal shows a panel of 7.
                var unitCount = pw.Count - _removedCounts.GetOrDefault(pw.DescriptionId, 0);
                if (unitCount > 0)
                    InitNewButton(WeaponType.Unit, pw, pw.DescriptionId)
                        .SetCount(unitCount)
                        .transform.SetParent(Troops, false);
            }
            
            foreach (var pw in Share.City.Weapons[WeaponType.Spell])
            {
                cnt++;
                
                var spellIndex = pw.DescriptionId + MaxUnitId;
                var spellCount = pw.Count - _removedCounts.GetOrDefault(spellIndex, 0);
                if (spellCount > 0)
                    InitNewButton(WeaponType.Spell, pw, spellIndex)
                        .SetCount(spellCount)
                        .transform.SetParent(Spells, false);
            }

            foreach (var w in Share.City.Weapons.ClanUnits)
            {
                cnt++;
                
                var index = FirstClanUnitId + w.DescriptionId + LevelMultiplier * w.Level;
                var cnt1 = w.Count - _removedCounts.GetOrDefault(index, 0);
                if (cnt1 > 0)
                {
                    var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, PoolType.UI).GetComponent<WeaponPanelScript>();
                    // Clan units show their own level rather than the researched level.
                    panel.Set(WeaponType.Unit, w.DescriptionId, w.Level, true).SetCount(cnt1).SetIndex(index).SetClan(true);

                    // Panels created while edit mode is on need editing enabled here, because the
                    // toggle handler only touched the panels that existed when it ran.
                    if (EditArmyToggle.isOn)
                        SetWeaponEditable(panel, true);

                    panel.transform.SetParent(ClanTroops, false);
                }
            }

            EditArmyToggle.interactable = cnt > 0;
        }
        
        /// <summary>
        /// Each line shows produced weight minus pending removed weight against capacity. Clan
        /// capacity is 0 when there is no clan bunker, and heroes always show 0 of 0.
        /// </summary>
        private void UpdateTexts()
        {
            TroopsCount.text = LangUtils.Lang("ArmyOverview.Troops", Share.City.Weapons.ProducedWeight(WeaponType.Unit) - _removedWeaponsWeights[0], Share.City.Buildings.WeaponCapacity(WeaponType.Unit));
            var clanBunker = Share.City.Buildings.ClanBunker();
            ClanTroopsCount.text = LangUtils.Lang("ArmyOverview.ClanTroops", Share.City.Weapons.ClanUnits.Weight - _removedWeaponsWeights[2], (clanBunker != null ? clanBunker.ClanBunkerLevelDescription.UnitCapacity : 0));
            SpellsCount.text = LangUtils.Lang("ArmyOverview.Spells", Share.City.Weapons.ProducedWeight(WeaponType.Spell) - _removedWeaponsWeights[1], Share.City.Buildings.WeaponCapacity(WeaponType.Spell));
            HeroesCount.text = LangUtils.Lang("ArmyOverview.Heroes", 0, 0);
        }

        private WeaponPanelScript InitNewButton(WeaponType type, Model.User.ProducedWeapon weapon, int index)
        {
            var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab, PoolType.UI).GetComponent<WeaponPanelScript>();
            panel.Set(type, weapon.DescriptionId, Share.City.Research.LearnedLevel(type, weapon.DescriptionId), true).SetIndex(index);
            if (EditArmyToggle.isOn)
                SetWeaponEditable(panel, true);
            return panel;
        }
        
        /// <summary>
        /// The request button shows once the next request time has passed, or whenever the user has
        /// no valid clan. Otherwise the timeout block shows a countdown, given this method as its
        /// action, together with the cost of an immediate request.
        /// </summary>
        private void UpdateRequestButton()
        {
            var hasClan = Share.User.Clan.Valid;
            
            bool requestReady = Share.User.City.Weapons.ClanUnits.NextRequest <= Share.City.Now || !hasClan;
            RequestButton.SetActive(requestReady);
            WaitForRequestTimeoutBlock.SetActive(!requestReady);

            if (!requestReady)
            {
                RequestTimeLeft.Set(Share.City.Weapons.ClanUnits.LastRequest, Share.User.City.Weapons.ClanUnits.NextRequest)
                    .SetAction(UpdateRequestButton);
                RequestCost.SetAmount(Share.City.Weapons.ImmediateRequestHelpCost().Value);
            }
        }
        
        /// <summary>
        /// Limits request-button refreshes to once per real-time second.
        /// </summary>
        private void Update()
        {
            if (Time.realtimeSinceStartup > _updTime)
            {
                _updTime = Time.realtimeSinceStartup + 1f;

                UpdateRequestButton();
            }
        }

        /// <summary>
        /// The subscription follows the enabled state and is skipped when Share.Client is null.
        /// OnDisable uses the same check, so adding and removing stay paired.
        /// </summary>
        public void OnEnable()
        {
            if (Share.Client != null)
                Share.City.Weapons.Changed += UpdatePanel;
        }

        public void OnDisable()
        {
            if (Share.Client != null)
                Share.City.Weapons.Changed -= UpdatePanel;
        }

        public void OnResetRequestTimer()
        {
            OnRequestTroopsButtonClick();
        }

        public void OnRequestTroopsButtonClick()
        {
            // The dialog gets a check of whether the timeout block is showing, and OnRequestHelp
            // to refresh the button and home selection afterwards.
            ClanClientUtils.RequestTroopsDialog(() => WaitForRequestTimeoutBlock.activeSelf, OnRequestHelp);
        }

        private void OnRequestHelp()
        {
            UpdateRequestButton();
            Share.PrimaryScenes.HomeScene.UpdateSelected();
        }

        /// <summary>
        /// Entering edit mode enables the minus control and press-and-hold on every current panel.
        /// Leaving it drops pending removals and rebuilds from the city's actual weapons.
        /// </summary>
        public void OnEditArmyButtonValueChanged(bool value)
        {
            ConfirmEditButton.SetActive(value);
            EditArmyToggleText.text = value ? LangUtils.Lang("Cancel") : LangUtils.Lang("ArmyOverview.EditArmy");
            
            for (int i = 0; i < Troops.childCount; i++)
            {
                SetWeaponEditable(Troops.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            }

            for (int i = 0; i < ClanTroops.childCount; i++)
            {
                SetWeaponEditable(ClanTroops.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            }
            
            for (int i = 0; i < Spells.childCount; i++)
            {
                SetWeaponEditable(Spells.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            }

            if (!value)
            {
                _removedCounts.Clear();
                _removedWeaponsWeights.Fill(0);
                UpdatePanel();
            }
        }

        /// <summary>
        /// Destroys each pending removal. UpdatePanel is unsubscribed meanwhile so a Changed event
        /// per destroyed entry does not rebuild the panel each time. The edit toggle is then
        /// switched off.
        /// </summary>
        public void OnConfirmEditButtonClick()
        {
            if (_removedCounts.Count > 0)
            {
                Share.City.Weapons.Changed -= UpdatePanel;

                foreach (var index in _removedCounts.Keys)
                {
                    if (index < FirstClanUnitId)
                    {
                        // For example, index 10004 decodes to spell id 4 and index 4 to unit id 4.
                        // Level 0 is passed for the city's own weapons.
                        var type = index >= MaxUnitId ? WeaponType.Spell : WeaponType.Unit;
                        var weapon = new Weapon(type, index % MaxUnitId, 0, _removedCounts[index]);
                        Share.Client.City.DestroyWeapon(weapon);
                    }
                    else
                    {
                        var type = WeaponType.Unit;
                        // Reverses the clan encoding: 20307 gives multiple 307, so id 7 (307 %
                        // 100) and level 3 (307 / 100).
                        var multiple = index - FirstClanUnitId;
                        var weapon = new Weapon(type, multiple % LevelMultiplier, multiple / LevelMultiplier, _removedCounts[index]);
                        Share.Client.City.DestroyWeapon(weapon, true);
                    }
                }

                Share.City.Weapons.Changed += UpdatePanel;
            }
            
            EditArmyToggle.isOn = false;
        }
        
        private void SetWeaponEditable(WeaponPanelScript w, bool editable)
        {
            if (editable)
                w.EnableMinus().EnablePressAndHold(OnWeaponPressed, OnWeaponReleased, TimeSpan.Zero);
            else
                w.DisableMinus().DisablePressAndHold();
        }

        /// <summary>
        /// Linear search through units, clan units and spells. Returns null when no panel carries
        /// the index.
        /// </summary>
        private WeaponPanelScript FindByIndex(int index)
        {
            for (var i = 0; i < Troops.childCount; i++)
            {
                var w = Troops.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }
            
            for (var i = 0; i < ClanTroops.childCount; i++)
            {
                var w = ClanTroops.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }
            
            for (var i = 0; i < Spells.childCount; i++)
            {
                var w = Spells.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }

            return null;
        }
        
        /// <summary>
        /// Handles one minus step. delta is capped at the panel's current count, recorded as a
        /// pending removal with its weight in the group's slot, and shown at once. For example, a
        /// count of 3 with a delta of 5 is capped to 3, which leaves 0 and forces the hold to
        /// release.
        /// </summary>
        private void OnWeaponPressed(int index, int cnt, int delta)
        {
            var w = FindByIndex(index);
            var during = w.GetCount();
            
            if (delta > during) delta = during;

            var after = during - delta;

            _removedCounts.Increase(index, delta);
            // index / MaxUnitId picks the weight slot, and the weight added is delta times the
            // weapon's per-unit weight.
            _removedWeaponsWeights[index / MaxUnitId] += delta * Share.ConfigCity.WeaponWeight(w.Type, w.DescriptionId);
                
            w.SetCount(after);
            UpdateTexts();

            if (after <= 0)
            {
                w.ThisButton.ForceRelease();
                OnWeaponReleased(index, after + cnt);
            }
        }
        
        private void OnWeaponReleased(int id, int cnt)
        {
        }
    }
}
