/*
 * Lab screen with three parts: a list of researchable units and spells with their cost or lock
 * state, a panel for the research in progress with its timer, and an info panel that opens when a
 * list entry is picked. Bind stores the laboratory and the scene's finish-now and start-research
 * callbacks, then builds the list. Update polls the laboratory's Busy flag and rebuilds the list
 * only when research starts or ends. List entries identify their description by an encoded index
 * that GetDescriptionByIndex decodes. The info panel is created once on first use and toggled
 * against LabPanel.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using System;
    using System.Collections.Generic;

    using TMPro;

    using UnityEngine;
    using UnityEngine.UI;

    using Model.Config;
    using Model.Types;
    using Model.User;

    using global::Unity.Localization;
    using Common;
    using BelriNex.Unity.Game.Common;

    public class LabLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI WeaponName;
        public CountDownTimerScript Timeleft;
        public Image CurrentWeapon;
        public UnitRenderRawImage CurrentWeaponModel;
        public CostButton FinishButton;
        public Transform WeaponList;
        public GameObject CurrentResearch;
        public GameObject NoResearch;
        public Transform UnitInfoContainer;
        public GameObject LabPanel;

        /// <summary>
        /// _busy mirrors the last seen lab.Busy so that Update can detect when research starts and
        /// ends. _lastResearchId and _lastResearchLevel cache the research on display, so its model
        /// or sprite is reloaded only when it changes; setting the id to -1 forces a reload.
        /// </summary>
        private LaboratoryBuilding _lab = null;
        private bool _busy = false;
        private Action _now = null;
        private Action<IWeaponDescription> _okResearch = null;

        private int _lastResearchId;
        private int _lastResearchLevel;

        private UnitInfoScript _unitInfo = null;

        public LabLayer()
        {
        }

        internal void Init()
        {
            NoResearch.SetActive(false);
            CurrentResearch.SetActive(false);
        }

        /// <summary>
        /// Any n other than 0 gives the spell descriptions.
        /// </summary>
        private IEnumerable<IWeaponDescription> Descriptions(int n)
        {
            // 0 - unit, 1 - spell
            return n == 0 ? Share.ConfigCity.Unit.Descriptions : Share.ConfigCity.Spell.Descriptions;
        }

        /// <summary>
        /// Decodes the index built in UpdateUnits as type * 10000 + position. For example, 10003
        /// gives n = 1 and i = 3, the fourth spell description. Each list must stay under 10000
        /// entries for the index to round-trip.
        /// </summary>
        private IWeaponDescription GetDescriptionByIndex(int index)
        {
            int n = index/10000; // 0 - unit, 1 - spell
            int i = index%10000; // index of description item
            return n == 0 ? Share.ConfigCity.Unit.Descriptions[i] : Share.ConfigCity.Spell.Descriptions[i];
        }

        internal void Bind(LaboratoryBuilding lab, Action nowAction, Action<IWeaponDescription> okResearchAction)
        {
            _lab = lab;
            // This is taken from the panel state, which Init sets inactive, so the first Update
            // after binding treats a busy lab as a start and sets up the timer.
            _busy = CurrentResearch.activeSelf;
            _now = nowAction;
            _okResearch = okResearchAction;
            FinishButton.Set(CompleteCost, OnFinishNow);

            // Starts the countdown for research that is already running at bind time.
            if (lab.Busy)
            {
                Timeleft.Set(lab.StartTime, lab.FinishTime)
                    .Start();
            }

            Header.SetLangText("Lab.Header").SetBack(null).SetClose(OnClose);

            UpdateUnits();
            // false skips a second list build, since UpdateUnits has just run.
            Update(false);
        }

        /// <summary>
        /// Cost of finishing now, queried by the finish button; it is 0 when nothing is being
        /// researched.
        /// </summary>
        private int CompleteCost()
        {
            return _lab.Busy
                ? WorkerUtils.ImmediateCompleteCost(_lab).Value
                : 0;
        }

        /// <summary>
        /// Refills WeaponList from both description lists and skips entries whose Producer is 0. j
        /// counts every description, skipped ones included, so the encoded index matches the
        /// entry's position in its list.
        /// </summary>
        private void UpdateUnits()
        {
            ClearUnits();

            int typeIndex = 0;
            for (int n = 0; n < 2; n++)
            {
                int j = 0;
                foreach (var desc in Descriptions(n))
                {
                    if (desc.Producer != 0)
                    {
                        GameObject newbd = PoolUtils.GetFromUiPool(Share.PrefabLinks.UiLinks.UnitProductionPanelPrefab, 3);
                        var newus = newbd.GetComponent<WeaponPanelScript>();
                        int alreadyMade = ShareUtils.GetNextUpgradeLevel(desc);
                        bool isMaxLevel = ShareUtils.IsMaxLevel(desc);
                        // The entry shows one level past alreadyMade, or alreadyMade itself at
                        // maximum; for example, alreadyMade 2 below maximum shows 3. The last
                        // argument is false when alreadyMade is 0.
                        newus.Set(desc.Type, desc.Id, alreadyMade + (isMaxLevel ? 0 : 1), alreadyMade > 0)
                            .SetIndex(typeIndex * 10000 + j);

                        // The checks run in this order: not yet obtained, at maximum, laboratory
                        // level too low (the button only shows a warning), otherwise the button
                        // opens the info panel and the research cost is shown.
                        if (alreadyMade == 0)
                        {
                            newus.SetDisabled();
                        }
                        else if (isMaxLevel)
                        {
                            newus.SetMaxReached();
                        }
                        else
                        {
                            int needLabLevel = ShareUtils.NeedUpgradeLabToLevel(desc);
                            if (needLabLevel > 0)
                            {
                                newus.SetNeedLab(needLabLevel);

                                newus.EnableButton(index =>
                                    MessageBoxLayer.Warning(LangUtils.Lang<int>("Lab.NeedLevel", needLabLevel), true));
                            }
                            else
                            {
                                newus.EnableButton(OnWeapon);
                                var cost = ShareUtils.GetActualResearchInfo(desc);
                                newus.SetCost(cost.ResearchCost);
                            }
                        }

                        // With worldPositionStays false, the prefab keeps its local layout under
                        // the list.
                        newbd.transform.SetParent(WeaponList.transform, false);
                    }

                    j++;
                }

                typeIndex++;
            }
        }

        private void ClearUnits()
        {
            Share.Pools.UiPool.AllChildrenToPool(WeaponList.transform);
        }

        public void Update()
        {
            Update(true);
        }

        /// <summary>
        /// Polls the laboratory, and does nothing while the info panel is open. withUnits controls
        /// whether a start or end of research rebuilds the list.
        /// </summary>
        private void Update(bool withUnits)
        {
            if (_unitInfo != null && _unitInfo.gameObject.activeSelf)
            {
                return;
            }
            
            if (_lab.Busy)
            {
                // Acts only on the change into busy, so the timer is started once rather than on
                // every poll.
                if (!_busy)
                {
                    _busy = true;
                    Timeleft.Set(_lab.StartTime, _lab.FinishTime)
                        .Start();

                    if (withUnits) UpdateUnits();
                }

                NoResearch.SetActive(false);
                CurrentResearch.SetActive(true);

                var researchName = ShareUtils.DisplayName(Share.ConfigCity.GetWeaponDescription(_lab.ResearchType, _lab.ResearchId));

                WeaponName.text = LangUtils.Lang("Lab.InfoPanel", researchName, _lab.ResearchLevel);

                // Reloads the model or sprite only when the researched item or its level has
                // changed since the last reload.
                if (_lab.ResearchId != _lastResearchId || _lab.ResearchLevel != _lastResearchLevel)
                {
                    _lastResearchId = _lab.ResearchId;
                    _lastResearchLevel = _lab.ResearchLevel;

                    if (_lab.ResearchType == WeaponType.Unit)
                    {
                        CurrentWeapon.gameObject.SetActive(false);
                        CurrentWeaponModel.Set(_lab.ResearchId, _lab.ResearchLevel);
                    }
                    else
                    {
                        CurrentWeaponModel.gameObject.SetActive(false);
                        CurrentWeapon.gameObject.SetActive(true);
                        Share.ImageManager.LoadWeaponSprite(_lab.ResearchType, _lab.ResearchId, _lab.ResearchLevel, CurrentWeapon);
                    }
                }
            }
            else
            {
                // Also taken when NoResearch is still hidden, as it is after Init, so the idle
                // panel is set up on the first idle poll.
                if (_busy || !NoResearch.activeSelf)
                {
                    _busy = false;

                    if (withUnits) UpdateUnits();
                }

                CurrentResearch.SetActive(false);
                NoResearch.SetActive(true);
            }
        }

        /// <summary>
        /// Releases the sprites held by the current-research image and the info panel, and hides
        /// the 3D model.
        /// </summary>
        public void UnloadImages()
        {
            Share.ImageManager.UnloadSpriteFromImage(CurrentWeapon);
            if (_unitInfo != null && _unitInfo.Img != null)
            {
                Share.ImageManager.UnloadSpriteFromImage(_unitInfo.Img);
            }
            if (CurrentWeaponModel != null)
            {
                CurrentWeaponModel.gameObject.SetActive(false);
            }
        }

        public void OnClose()
        {
            // if unit descript opened - close it and return to panel
            if (_unitInfo != null && _unitInfo.gameObject.activeSelf)
            {
                OnBack();
            }

            // The scene closes either way; OnBack first resets the header and panels so the layer
            // reopens on the list.
            Scene.Close();
        }

        public void OnBack()
        {
            Header.SetLangText("Lab.Header").SetBack(null);

            if (_unitInfo != null)
            {
                _unitInfo.gameObject.SetActive(false);
            }

            LabPanel.SetActive(true);

            // Forces Update to reload the current research model or sprite.
            _lastResearchId = -1;
            Update();
        }

        public void OnFinishNow()
        {
            _now();
        }

        public override void OnSceneActivated()
        {
            base.OnSceneActivated();

            // Makes the first Update after activation reload the research visuals that
            // UnloadImages released.
            _lastResearchId = -1;
        }

        /// <summary>
        /// Opens the info panel for the picked entry, passing the current busy state, and switches
        /// the header to show the target level with a back button.
        /// </summary>
        private void OnWeapon(int index)
        {
            var desk = GetDescriptionByIndex(index);

            var alreadyMade = ShareUtils.GetNextUpgradeLevel(desk);
            CreateUnitInfo();
            if (_unitInfo != null)
            {
                _unitInfo.SetResearch(desk, alreadyMade, OnOkResearch, _busy);
                _unitInfo.gameObject.SetActive(true);
                Header.SetText(LangUtils.Lang("Lab.InfoHeader", ShareUtils.DisplayName(desk), alreadyMade+1))
                    .SetBack(OnBack);
                LabPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Creates the info panel once, hidden, under UnitInfoContainer. If there is no prefab,
        /// _unitInfo stays null and OnWeapon does nothing.
        /// </summary>
        private void CreateUnitInfo()
        {
            if (_unitInfo == null)
            {
                var prefab = Share.PrefabLinks.UiLinks.UnitInfoPanelPrefab;
                if (prefab != null)
                {
                    _unitInfo = Instantiate(prefab).GetComponent<UnitInfoScript>();
                    _unitInfo.transform.SetParent(UnitInfoContainer, false);
                    _unitInfo.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts research for the description held by the info panel through the scene callback,
        /// then returns to the list.
        /// </summary>
        private void OnOkResearch()
        {
            if (_unitInfo != null)
            {
                _okResearch(_unitInfo.WeaponDescription);
            }

            OnBack();
        }
    }
}
