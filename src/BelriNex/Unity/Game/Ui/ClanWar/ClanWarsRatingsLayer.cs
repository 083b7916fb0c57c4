/*
 * Hosts two tabbed panels in a framed layer: one steps through clan wars and their ratings, the
 * other shows divisions. Entering the scene stack initialises both panels and wires the header
 * close button, and leaving closes them. Each time the layer becomes active it refreshes the
 * divisions panel, but only when the user's clan differs from the one last shown. The first
 * activation also puts the tabs into their starting state. The divisions panel reports its state
 * changes back so the header's back button can follow it.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using global::Common.Nexus;
    using Home;
    using Model.ClanWar;
    using UnityEngine;
    using UnityEngine.UI;
    using global::Unity.Utils;
    using Utils = global::Unity.Utils.Utils;

    public class ClanWarsRatingsLayer : UiLayerWithFrame
    {
        public Toggle WarInfoTab;
        public Toggle DivisionsInfoTab;
        public ClanWarsRatingsPanel WarInfoPanel;
        public ClanWarsDivisionsPanel DivisionsInfoPanel;

        /// <summary>
        /// Clan last passed to the divisions panel. Because it starts at None, a user without a
        /// clan never triggers a fill.
        /// </summary>
        private ObjectId _lastClan = ObjectId.None;
        private bool _firstTimeOpening = true;

        public void Init()
        {
            Header.Title.SetActive(false);
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            WarInfoPanel.Init();
            // The callback lets the layer rebuild the header back button whenever the divisions
            // panel switches state.
            DivisionsInfoPanel.Init(OnDivisionPanelStateChanged);
            Header.SetClose(OnCloseClick);
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            WarInfoPanel.Close();
            DivisionsInfoPanel.Close();
        }

        public void UpdateCurrentWar(global::BelriNex.Model.ClanWar.ClanWar war)
        {
            WarInfoPanel.UpdateCurrentWar(war);
        }

        #region UI Events

        public void OnCloseClick()
        {
            Scene.Close();
        }

        public void OnWarInfoTabChanged(bool value)
        {
            Utils.ChangeTabView(WarInfoTab, value);
            WarInfoPanel.gameObject.SetActive(value);
        }

        public void OnDivisionInfoTabChanged(bool value)
        {
            Utils.ChangeTabView(DivisionsInfoTab, value);
            DivisionsInfoPanel.gameObject.SetActive(value);
            // Leaving the divisions tab resets its panel, so coming back to it starts from its
            // default state.
            if (!value)
            {
                DivisionsInfoPanel.ResetState();
            }
        }

        public void LoadImages(System.Action onLoad)
        {
            DivisionsInfoPanel.LoadImages(onLoad);
        }

        #endregion

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                if (_firstTimeOpening)
                {
                    _firstTimeOpening = false;
                    InitTabs();
                }
                FillDivisionPanel();
            }
        }

        private void FillDivisionPanel()
        {
            if (_lastClan != Share.User.Clan)
            {
                _lastClan = Share.User.Clan;
                DivisionsInfoPanel.Set(_lastClan);
            }
        }

        private void OnDivisionPanelStateChanged()
        {
            // A back action is offered only while the panel is in its info state and the clan's
            // division is above zero, and that action leaves the info block; in every other case
            // null is passed.
            Header.SetBack(DivisionsInfoPanel.InfoState && DivisionsInfoPanel.MyClanDivision > 0 ? () => DivisionsInfoPanel.ShowInfoBlock(false) : (System.Action)null);
        }

        private void InitTabs()
        {
            // If the toggle is already on, setting isOn would not change its value, so both tab
            // handlers are called directly to bring the views in line; otherwise switching it on
            // raises the Unity toggle's value-changed event.
            if (WarInfoTab.isOn)
            {
                OnWarInfoTabChanged(true);
                OnDivisionInfoTabChanged(false);
            }
            else WarInfoTab.isOn = true;
        }
    }
}
