/*
 * Runs the army screen's tab strip. Tab 0 is the summary, indices 1 to 4 are unit factory tabs and
 * 5 to 6 are spell factory tabs. ShowTab switches between the overview panel and the producer view
 * for the selected building. Init wires every toggle to ShowTab, Bind or BindSummary picks the
 * first tab, and UpdateTabs refreshes tab visibility, status icons and colors from the city's
 * buildings. The Halva ad button is polled from Update, and a successful ad sets a flag that the
 * next frame turns into a troop-removal call. _ordered is cleared when the layer enters the scene
 * stack and reported to statistics when it leaves.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ArmyLayer : UiLayerWithFrame
    {
        public GameObject ProductionPanel;
        public Transform UnitInfoContainer;
        public ArmyOverviewPanel ArmyOverviewPanel;
        public ProducerViewScript ProducerView;
        public GameObject TabsBackground;
        public GameObject SummaryTabButton;
        public GameObject[] FactoryTabButtons;
        public GameObject[] SpellsTabButtons;
        public GameObject Halva;
        public GameObject HalvaAnim;
        public GameObject HalvaNoAnim;
        public TextMeshProUGUI HalvaTime;
        public Sprite TabWorking;
        public Sprite TabUnderConstruction;
        public Image[] PrevNextButtons;

        public GameObject BackButton;
        
        /// <summary>
        /// Number of tab indices that OnNext and OnPrev cycle through. With Summary at 0,
        /// TabForIndex sends indices 1 to Factories+3 to FactoryTabButtons and the rest, starting
        /// at Spells, to SpellsTabButtons.
        /// </summary>
        public const int Tabs = 7;
        public const int Summary = 0;
        public const int Factories = 1;
        public const int Spells = 5;
        private static readonly Color InactiveTabColor = new Color(0.69803923f, 0.60784316f, 0.5019608f);
        private static readonly Color InactiveImageColor = new Color(0.47843137f, 0.47843137f, 0.47843137f);

        /// <summary>
        /// Per-weapon counts handed to ProducerView.Set. They are cleared on entering the scene
        /// stack and passed to StatisticUtils.Ordered on exit if not empty.
        /// </summary>
        private readonly Dictionary<IWeaponDescription, int> _ordered = new Dictionary<IWeaponDescription, int>();
        /// <summary>
        /// -1 means no tab has been shown yet, so the first ShowTab skips restyling a previous tab.
        /// </summary>
        private int _currentTab = -1;

        private UnitInfoScript _unitInfo;
        /// <summary>
        /// Set by the ad callback and consumed in the next Update, which moves the troop removal
        /// from the callback into the frame loop.
        /// </summary>
        private bool _doRemoveTroops;
        /// <summary>
        /// Makes StatisticUtils.ShowAdIcon fire once while the button stays visible. It is re-armed
        /// when an ad starts and when the scene is deactivated.
        /// </summary>
        private bool _firstIcon;

        private BuildingDescription FactoryDesc
        {
            get { return Share.ConfigCity.Building[SpecialBuilding.Factory]; }
        }

        private BuildingDescription SpellFactoryDesc
        {
            get { return Share.ConfigCity.Building[SpecialBuilding.SpellFactory]; }
        }
        
        /// <summary>
        /// Tutorial state kept on ProducerView. It is 1 on activation when the first-fight
        /// production lesson is pending, 2 after a helper dialog's callback, and 0 on deactivation.
        /// OnClose treats any positive value as a reason to intercept closing.
        /// </summary>
        private int ForceTutorialProduce
        {
            get { return ProducerView.ForceTutorialProduce; }
            set { ProducerView.ForceTutorialProduce = value; }
        }

        /// <summary>
        /// Real-time deadline for the next UpdateHalva poll from Update. 0 turns polling off.
        /// </summary>
        private float _updateHalvaNextTime;
        private Action _onClose;
        public void SetCloseAction(Action onClose)
        {
            _onClose = onClose;
        }

        /// <summary>
        /// Called once from ArmyScene's constructor. Each loop copies i into idx so every closure
        /// keeps its own index; capturing the shared loop variable would give every listener the
        /// final value. Factory button i opens tab i+1 and spell button i opens tab i+5.
        /// </summary>
        public void Init()
        {
            Header.SetClose(OnClose);
            Header.SetBack(null);

            SummaryTabButton.GetComponent<TouchToggle>().onValueChanged.AddListener(delegate(bool b) { if (b) ShowTab(Summary); });

            for (int i = 0; i < FactoryTabButtons.Length; i++)
            {
                int idx = i;
                FactoryTabButtons[i].GetComponent<TouchToggle>().onValueChanged.AddListener(delegate(bool b) { if (b) ShowTab(idx + 1); });
            }

            for (int i = 0; i < SpellsTabButtons.Length; i++)
            {
                int idx = i;
                SpellsTabButtons[i].GetComponent<TouchToggle>().onValueChanged.AddListener(delegate(bool b) { if (b) ShowTab(idx + Spells); });
            }
            
            UpdateHalva();
        }

        /// <summary>
        /// The button shows only when ads are enabled, some producer is working and an ad is ready.
        /// When the first two hold but no ad is ready, a retry is scheduled 5 real-time seconds
        /// later through Update. In every other case polling stays off because the deadline was
        /// reset to 0 at the start.
        /// </summary>
        public void UpdateHalva()
        {
            _updateHalvaNextTime = 0;
            AdsHelper.Init();
            var show = AdsHelper.Enabled && Share.City.Buildings.HasWorkingProducers();
            Halva.SetActive(show && AdsHelper.IsReady);

            if (Halva.activeSelf)
            {
                HalvaAnim.SetActive(false);
                HalvaNoAnim.SetActive(true);

                int s = Share.ConfigCity.Misc.AdSkipSeconds;
                // Only whole minutes are shown: an AdSkipSeconds of 150 gives 150 / 60 = 2.
                HalvaTime.text = string.Format("{0} {1}", s / 60, LangUtils.Lang("Time.Minutes"));

                if (!_firstIcon)
                {
                    _firstIcon = true;
                    StatisticUtils.ShowAdIcon(StatAdConfigs.QuickTraining);
                }
            }
            else if (show)
            {
                _updateHalvaNextTime = Time.realtimeSinceStartup + 5.0f;
            }
        }
        
        public void Bind(ProducerBuilding building)
        {
            ShowTab(BuildingTabIndex(building));
            UpdateTabs();
        }
        
        public void BindSummary()
        {
            ShowTab(Summary);
            UpdateTabs();
        }
        
        /// <summary>
        /// Steps forward with wrap-around, skipping indices that have no usable building. HasIndex
        /// accepts Summary in every case, so the loop ends. For example, from tab 6, (6+1)%7 gives
        /// 0.
        /// </summary>
        public void OnNext()
        {
            int sh = _currentTab;
            do
            {
                sh = (sh + 1) % Tabs;
            } while (!HasIndex(sh));
            ShowTab(sh);
        }

        public void OnPrev()
        {
            int sh = _currentTab;
            do
            {
                // Adding Tabs before subtracting keeps the value non-negative: from 0, (0+7-1)%7
                // gives 6.
                sh = (sh + Tabs - 1) % Tabs;
            } while (!HasIndex(sh));
            ShowTab(sh);
        }

        public void Update()
        {
            // A pending troop removal takes priority over the timed poll, and it also ends with a
            // poll of UpdateHalva.
            if (_doRemoveTroops)
            {
                _doRemoveTroops = false;

                if (Share.City.Buildings.HasWorkingProducers())
                {
                    Debug.LogWarning("DoRemoveTroops");
                    // The ProducerView animation starts before the service call.
                    // OnSomethingUpdated then refreshes the tabs and the producer view with the
                    // new state.
                    ProducerView.AnimtingTotalTime(1.6f);
                    Share.CityService.RemoveTroops();

                    OnSomethingUpdated();
                }

                UpdateHalva();
            }
            else if (_updateHalvaNextTime > 0 && Time.realtimeSinceStartup >= _updateHalvaNextTime)
            {
                UpdateHalva();
            }
        }

        /// <summary>
        /// Does nothing while the animated state is showing, so a second ad cannot be started
        /// during the first. Polling stops and the ad-icon statistic is re-armed before the ad is
        /// shown, and OnHalvaDone receives the result.
        /// </summary>
        public void OnHalva()
        {
            if (!HalvaAnim.activeSelf)
            {
                _updateHalvaNextTime = 0;
                _firstIcon = false;

                Debug.LogWarning("Start RemoveTroops");

                HalvaNoAnim.SetActive(false);
                HalvaAnim.SetActive(true);

                AdsHelper.Show(OnHalvaDone, StatAdConfigs.QuickTraining);
            }
        }

        private void OnHalvaDone(bool successfully)
        {
            // 1 is a deadline that is already past, so the next Update polls the button whether or
            // not the ad succeeded.
            _updateHalvaNextTime = 1;

            if (successfully)
            {
                _doRemoveTroops = true;
            }
        }

        public override void OnSceneDeactivated()
        {
            base.OnSceneDeactivated();

            _doRemoveTroops = false;
            _firstIcon = false;
        }

        /// <summary>
        /// Summary cannot be opened during the tutorial. The previous tab is restyled after the new
        /// toggle is set, because SetTabView reads each toggle's current isOn. The panel shown
        /// depends only on whether ind is Summary.
        /// </summary>
        private void ShowTab(int ind)
        {
            if (ind == Summary && QuestsUtils.InTutorial()) return;

            TabForIndex(ind).GetComponent<TouchToggle>().isOn = true;
            
            if (_currentTab != -1 && _currentTab != ind)
                SetTabView(_currentTab);

            SetTabView(ind);
            _currentTab = ind;

            if (ind == Summary)
                ShowArmyOverview();
            else
                ShowProduction(BuildingForIndex(ind));
        }
        
        /// <summary>
        /// The header shows the building's name. ProducerView receives OnInfo as the callback that
        /// opens unit details, along with the shared _ordered map.
        /// </summary>
        private void ShowProduction(ProducerBuilding bld)
        {
            Header.SetLangText(ShareUtils.DisplayNameLang(bld.Description));
            BackButton.SetActive(false);

            ProducerView.Set(bld, OnInfo, _ordered);
            
            ArmyOverviewPanel.gameObject.SetActive(false);
            ProducerView.gameObject.SetActive(true);
            SetInfoView(false);
        }

        /// <summary>
        /// Opens unit details, creating the panel on first use. If the prefab link is null, no
        /// panel appears, but the back button and weapon header still change.
        /// </summary>
        private void OnInfo(WeaponType w, int id)
        {
            CreateUnitInfo();
            if (_unitInfo != null)
            {
                _unitInfo.SetInfo(w, id);
                SetInfoView(true);
            }

            BackButton.SetActive(true);
            Header.SetText(ShareUtils.DisplayNameWithLevel(Share.ConfigCity.GetWeaponDescription(w, id)));
        }

        /// <summary>
        /// Creates the panel lazily, once, under UnitInfoContainer and starts it hidden. Passing
        /// false to SetParent keeps the prefab's local layout values.
        /// </summary>
        private void CreateUnitInfo()
        {
            if (_unitInfo == null)
            {
                GameObject prefab = Share.PrefabLinks.UiLinks.UnitInfoPanelPrefab;
                if (prefab != null)
                {
                    _unitInfo = Instantiate(prefab).GetComponent<UnitInfoScript>();
                    _unitInfo.transform.SetParent(UnitInfoContainer, false);
                    _unitInfo.gameObject.SetActive(false);
                }
            }
        }
        
        private void ShowArmyOverview()
        {
            Header.SetLangText("Production.SummaryHeader");
            BackButton.SetActive(false);
            
            SetInfoView(false);
            ProducerView.gameObject.SetActive(false);
            ArmyOverviewPanel.InitPanel();
            ArmyOverviewPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// On a building tab during the production tutorial, closing is intercepted in two cases:
        /// the queue is not full and something can be produced, or the queue is full and
        /// CheckImmediateDisabled returns false. Either case opens a helper dialog instead and the
        /// layer stays open. Otherwise the one-time close action runs, ProducerView closes and the
        /// scene closes.
        /// </summary>
        private void OnClose()
        {
            var mute = false;
            if (ForceTutorialProduce > 0 && _currentTab > Summary)
            {
                if (!ProducerView.Full)
                {
                    if (ProducerView.CanProduceAny())
                    {
                        mute = true;
                        Share.PrimaryScenes.QuestDialog.ShowCustom("helper", LangUtils.Lang("Production.HelperText1", ProducerView.PrevTotal, ProducerView.PrevTotalMax), true, true, delegate
                        {
                            ForceTutorialProduce = 2;
                        });
                    }
                }
                else if (!ProducerView.CheckImmediateDisabled())
                {
                    mute = true;
                    Share.PrimaryScenes.QuestDialog.ShowCustom("helper", LangUtils.Lang("Production.HelperText3"), true, true, delegate
                    {
                        ForceTutorialProduce = 2;
                    });
                }
            }

            if (!mute)
            {
                if (_onClose != null)
                    _onClose();
                ProducerView.OnClose();
                Scene.Close();
            }
        }
        
        public void OnBackButtonClick()
        {
            OnBack();
        }
        
        /// <summary>
        /// Returns from unit details to the production view. It expects a building tab, because the
        /// result of BuildingForIndex is dereferenced for the header.
        /// </summary>
        private void OnBack()
        {
            SetInfoView(false);
            BackButton.SetActive(false);
            Header.SetLangText(ShareUtils.DisplayNameLang(BuildingForIndex(_currentTab).Description));

            if (Share.IsEditor)
                OnSomethingUpdated();
        }

        /// <summary>
        /// Production panel and tab strip are hidden exactly while unit details are visible.
        /// </summary>
        private void SetInfoView(bool value)
        {
            if (_unitInfo != null)
                _unitInfo.gameObject.SetActive(value);

            ProductionPanel.SetActive(!value);
            TabsBackground.SetActive(!value);
        }
        
        /// <summary>
        /// Tab index is the building's type index plus the group's base. For example, type index 1
        /// for a unit factory gives tab 2, and type index 0 for a spell factory gives tab 5.
        /// </summary>
        private int BuildingTabIndex(ProducerBuilding building)
        {
            int bldInd = BuildingsUtils.IndexType(Share.City.Buildings, building);

            if (building.ProduceType == WeaponType.Unit)
            {
                return Factories + bldInd;
            }
            return Spells + bldInd;
        }

        /// <summary>
        /// A tab can be selected only when a building exists at that index and is not under
        /// construction.
        /// </summary>
        private bool HasIndex(int ind)
        {
            if (ind == Summary)
                return true;

            var b = BuildingForIndex(ind);
            return b != null && !b.UnderConstruction;
        }
        
        /// <summary>
        /// Indices from Spells upward look up spell factories at offset ind-5. Lower indices look
        /// up unit factories at offset ind-1.
        /// </summary>
        private ProducerBuilding BuildingForIndex(int ind)
        {
            if (ind >= Spells)
                return (ProducerBuilding)BuildingsUtils.GetAtTypeIndex(Share.City.Buildings, SpellFactoryDesc, ind - Spells);

            return (ProducerBuilding)BuildingsUtils.GetAtTypeIndex(Share.City.Buildings, FactoryDesc, ind - Factories);
        }

        /// <summary>
        /// Index 4 (Factories+3) is the last factory button, and 5 maps to SpellsTabButtons[0].
        /// </summary>
        private GameObject TabForIndex(int ind)
        {
            if (ind == Summary)
            {
                return SummaryTabButton;
            }
            if (ind <= Factories+3)
                return FactoryTabButtons[ind - Factories];
            return SpellsTabButtons[ind - Spells];
        }

        /// <summary>
        /// Hides each button that has no building at its index. Otherwise it shows the status icon
        /// only while the building has a queue or is under construction, and disables the toggle
        /// during construction. Every button, hidden or not, gets isOn from _currentTab and is
        /// restyled.
        /// </summary>
        private void DoUpdateTabs(GameObject[] objs, int baseIndex)
        {
            for (int i = 0; i < objs.Length; i++)
            {
                GameObject tab = objs[i];
                ProducerBuilding building = BuildingForIndex(baseIndex + i);
                TouchToggle toggle = tab.GetComponent<TouchToggle>();
                if (building != null)
                {
                    Image img = tab.FindRecursive("Status").GetComponent<Image>();

                    // Construction wins the icon choice: a building that is both queued and under
                    // construction shows TabUnderConstruction.
                    bool working = building.QueueCount > 0 || building.UnderConstruction;
                    if (working)
                        img.sprite = building.UnderConstruction ? TabUnderConstruction : TabWorking;

                    toggle.interactable = !building.UnderConstruction;
                    img.enabled = working;
                }

                tab.SetActive(building != null);
                toggle.isOn = i + baseIndex == _currentTab;
                SetTabView(i + baseIndex);
            }
        }
        
        /// <summary>
        /// Updates the summary button first, then both building groups, then rechecks the ad
        /// button.
        /// </summary>
        private void UpdateTabs()
        {
            var toggle = SummaryTabButton.GetComponent<TouchToggle>();
            toggle.isOn = _currentTab == Summary;
            SetTabView(Summary);

            DoUpdateTabs(FactoryTabButtons, Factories);
            DoUpdateTabs(SpellsTabButtons, Spells);

            UpdateHalva();
        }

        /// <summary>
        /// Colors come from the toggle's isOn, so callers set isOn before calling this. Expects
        /// child objects named Background, Shadow and Image under the tab.
        /// </summary>
        private void SetTabView(int tabIndex)
        {
            TouchToggle tab = TabForIndex(tabIndex).GetComponent<TouchToggle>();
            tab.gameObject.FindRecursive("Background").GetComponent<Image>().color = tab.isOn ? Color.white : InactiveTabColor;
            tab.gameObject.FindRecursive("Shadow").SetActive(!tab.isOn);
            var image = tab.gameObject.FindRecursive("Image").GetComponent<Image>();
            image.color = tab.isOn ? Color.white : InactiveImageColor;
        }

        /// <summary>
        /// Called by ArmyScene on queue or weapon changes and after troop removal. The producer
        /// view is refreshed only on a building tab.
        /// </summary>
        public void OnSomethingUpdated()
        {
            UpdateTabs();
            if (_currentTab > Summary)
            {
                ProducerView.OnSomethingUpdated();
            }
        }

        /// <summary>
        /// Re-opens details for the weapon the panel last showed, which refreshes both the panel
        /// and the header.
        /// </summary>
        public void UpdateUnitInfoPanel()
        {
            CreateUnitInfo();
            if (_unitInfo != null)
                OnInfo(_unitInfo.WeaponDescription.Type, _unitInfo.WeaponDescription.Id);
        }
        
        /// <summary>
        /// Starts each visit with an empty _ordered map and loads the sprites and high-poly unit
        /// assets that this screen uses.
        /// </summary>
        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            
            _ordered.Clear();

            foreach (var b in PrevNextButtons)
            {
                Share.ImageManager.LoadPrevNextButtonSprite(b);
            }
            
            Share.PrefabLinks.UnitLinks.LoadHighpoly();
        }

        /// <summary>
        /// Reports ordered weapons if there are any, then releases the child panels' state,
        /// sprites, the unit renderer and the ad view.
        /// </summary>
        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            
            if (_ordered.Count > 0)
                StatisticUtils.Ordered(_ordered);

            ArmyOverviewPanel.OnExitSceneStack();
            ProducerView.OnExitSceneStack();
            
            Share.ImageManager.UnloadSpritesFromImages(PrevNextButtons);
            if (_unitInfo != null)
            {
                _unitInfo.gameObject.SetActive(false);
                Share.ImageManager.UnloadSpriteFromImage(_unitInfo.Img);
            }

            UnitRendererHelper.Disable();
            AdsHelper.Hide();
        }

        /// <summary>
        /// Arrow-key hotkeys are registered against this layer's GameObject so RemoveAllForLayer
        /// drops them together on deactivation. Activation also arms the production tutorial when
        /// the first-fight lesson is pending, and deactivation clears it.
        /// </summary>
        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.HighpolyUnits, 0);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.LeftArrow, OnPrev, gameObject);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.RightArrow, OnNext, gameObject);

                if (QuestsUtils.NeedToLearnHowToProduceArmyForTheFirstFight())
                {
                    ForceTutorialProduce = 1;
                }
            }
            else
            {
                Share.Hotkeys.RemoveAllForLayer(gameObject);
                ForceTutorialProduce = 0;
            }
        }
        
    }
}
