/*
 * Drives the HUD shown while a battle replays: the attacker's label and gathered gold and steam, a
 * fast-forward button with an optional tip, an editor-only debug panel and city map, and a
 * one-time message when Zorgs dominate. Init sets visibility from quest and battle state. Update
 * can bring the fast tip back early in the replay, and DrawResources adds the attacker's gains to
 * the base drawing.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.UserScenes;
using TMPro;
using UnityEngine;
using Unity.Localization;
using Unity.Utils;


namespace BelriNex.Unity.Game.Ui.Battle
{
    public class ReplayLayer : BattleLayerBase
    {
        public UserLabelScript Attacker;
        public ResourceAmount AttackerGold;
        public ResourceAmount AttackerSteam;
        public GameObject DebugPanel;
        public TextMeshProUGUI UnitLabel;

        public GameObject ZorgsDominated;
        public TextMeshProUGUI ZorgsDominatedText;
        
        public GameObject FastTip;
        public GameObject FastButtonShine;

        private DebugCityMap _debugMap;

        private readonly int[] _units = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 9, 17, 18 };
        private int _unit = 1;
        /// <summary>
        /// Maps the _unit index into _units, so the starting index 1 yields 1.
        /// </summary>
        private int Unit { get { return _units[_unit]; } }

        protected override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // The debug city map exists only in the editor, and ActiveChanged hides it whenever
            // the layer becomes inactive.
            if (Platform.Editor)
                _debugMap = new DebugCityMap();
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (_debugMap != null && !value)
                _debugMap.SetActive(false);
        }

        public override void Init(BelriNex.Model.Battle.Battle battle, CampaignLevel pveLevel = null)
        {
            base.Init(battle, pveLevel);
            Attacker.SetUser(battle.Attacker.Id);
            
            if (ZorgsDominated != null)
                ZorgsDominated.SetActive(false);
            
            // When robots are attacking, the attacker's label and resource counters stay hidden.
            AttackerGold.gameObject.SetActive(!QuestsUtils.IsRobotsAttackUs());
            AttackerSteam.gameObject.SetActive(!QuestsUtils.IsRobotsAttackUs());
            Attacker.gameObject.SetActive(!QuestsUtils.IsRobotsAttackUs());
            FastButton.gameObject.SetActive(Share.IsDebug ||
                                            !QuestsUtils.InTutorial());
            // The debug panel appears only in the editor, and not for a fake battle whose
            // FakeSetting is None.
            DebugPanel.SetActive(Platform.Editor && !(Battle.Fake && Battle.FakeSetting == FakeSetting.None));
            if(FastTip != null)
                FastTip.SetActive(Battle.FirstFakeLevelAfterTutorial);
            if (FastButtonShine != null)
                FastButtonShine.SetActive(FastTip != null && FastTip.activeSelf);
        }

        public override void Update()
        {
            base.Update();

            // CurrentTick * 50 < 20000 holds for ticks below 400, so a hidden tip is brought back
            // only early in the replay, and the shine follows the tip.
            if (Battle != null && FastTip != null && Battle.FakeLevel / 100 == 2 && !FastTip.activeSelf && Battle.CurrentTick * 50 < 20000)
            {
                if (FastTip != null)
                    FastTip.SetActive(Battle.FirstFakeLevelAfterTutorial);
                if (FastButtonShine != null)
                    FastButtonShine.SetActive(FastTip != null && FastTip.activeSelf);
            }
        }

        protected override void DrawResources()
        {
            base.DrawResources();
            AttackerGold.SetAmount((int)Battle.Summary.Resources.Gold);
            AttackerSteam.SetAmount((int)Battle.Summary.Resources.Steam);
        }

        public void ZorgsDomination()
        {
            if (ZorgsDominated != null && !ZorgsDominated.activeSelf)
            {
                ZorgsDominated.SetActive(true);
                // The damage text is used when the HQ bit is missing from Battle.Stars and the HQ
                // text when it is set. The activeSelf check makes this run once per Init.
                ZorgsDominatedText.text = LangUtils.Lang((Battle.Stars & Stars.HQ) == 0 ? "Battle.ZorgsDominatedDamage" : "Battle.ZorgsDominatedHq");
            }
        }
    }
}
