/*
 * The campaign screen: it shows rating, attack cost, shield and campaign progress, and holds the
 * OPveLevel islands found under PveContent. On every activation, Set refreshes each island, sums
 * its stars, selects an attackable island and scrolls to it. The islands call back through Select
 * and PveBattle; this layer keeps the one selected island in _selected and updates the reward
 * labels whenever it changes.
 */
using System;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace BelriNex.Unity.Game.Ui.OPve
{
    public class SelectBattleLayer : UiLayerBase, IPveLevelContainer
	{
		#region [Internal]

		/// <summary>
		/// Рейтинг
		/// </summary>
		public TextMeshProUGUI Rating;
		
		/// <summary>
		/// Прогресс кампании
		/// </summary>
		public TextMeshProUGUI PveProgress;
		
		/// <summary>
		/// Стоимость матча
		/// </summary>
		public ResourceAmount MatchCost;
				
        /// <summary>
        /// Панель щита
        /// </summary>
        public ShieldLayoutController Shield;

        /// <summary>
        /// Награда в игреках
        /// </summary>
        public TextMeshProUGUI PveGold;

        /// <summary>
        /// Награда в паре
        /// </summary>
        public TextMeshProUGUI PveSteam;

        /// <summary>
        /// Кнопка PvP
        /// </summary>
        public Button PvpButton;
        
        /// <summary>
        /// Содержимое с островками пве
        /// </summary>
        public Transform PveContent;

        /// <summary>
        /// Контейнер островков
        /// </summary>
        public ScrollRect Scroll;

        /// <summary>
        /// Стрелки на уровнях в обучении
        /// </summary>
        public GameObject TutorialArrow1, TutorialArrow2;
        #endregion

        /// <summary>
        /// Выбранная панель островка
        /// </summary>
        private OPveLevel _selected;
		
		#region [Base]
		#endregion

		#region [Lifecycle]
		#endregion

		#region [Parents]
        protected override bool HaveCloseAnimation
        {
            get { return false; }
        }

        #endregion

        #region [State]
        /// <summary>
        /// Binds every island under PveContent to this layer, passing a null level.
        /// </summary>
        internal void Init()
        {
            foreach (var level in PveContent.ComponentInAllChildren<OPveLevel>())
            {
                level.Init(this, null);
            }
        }
        #endregion

        #region [Data]
        internal void Set()
        {
            // Each arrow shows only while the tutorial battle level is 1 or 2 respectively.
            TutorialArrow1.SetActive(QuestsUtils.TutorialBattleLevel() == 1);
            TutorialArrow2.SetActive(QuestsUtils.TutorialBattleLevel() == 2);
            PvpButton.interactable = !QuestsUtils.InTutorial();
			Rating.text = Share.User.Rating.ToString();
			MatchCost.SetAmount(
				Share.ConfigCity.Raid.AttackCost(Share.City.Buildings.HqLevel()).Value);

            // The shield panel shows only while the shield expiry is later than the city's current
            // time.
            if (Share.User.Shield <= Share.City.Now)
            {
                Shield.gameObject.SetActive(false);
            }
            else
            {
                Shield.gameObject.SetActive(true);
                Shield.Set();
            }
            OPveLevel first = null;
            // Cleared so that Select below always treats the chosen island as a new selection and
            // fills the reward labels.
            _selected = null;

            int level = 0, max = 0;
            foreach (var panel in PveContent.ComponentInAllChildren<OPveLevel>())
            {
                panel.Set();
                level += panel.LevelStars;
                // Every island can give 3 stars. Example: four islands with 3, 2, 0 and 0 stars
                // show "5/12".
                max += 3;
                if (panel.CanAttack)
                {
                    // Overwritten on each match, so it ends up holding the last attackable island
                    // in child order.
                    first = panel;
                }
            }
            // Moved to the end so the arrows draw above the islands that Set may have reordered.
            TutorialArrow1.transform.SetAsLastSibling();
            TutorialArrow2.transform.SetAsLastSibling();
            PveProgress.text = string.Format("{0}/{1}", level, max);
            if (first != null)
            {
                Select(first);
                // Forces layout so that the positions and heights read below are current.
                Canvas.ForceUpdateCanvases();
                var y = first.gameObject.transform.parent.GetComponent<RectTransform>().transform.localPosition.y;
                var contentHeight = RectTransformExtensions.GetHeight((RectTransform)PveContent);
                var viewportHeight = RectTransformExtensions.GetHeight((RectTransform)Scroll.gameObject.transform);
                // Centres the island's parent in the viewport. Example: y of -900, viewport 600
                // and content 2000 give 1 - (900 - 300) / 1400 ≈ 0.571, then clamped to 0..1.
                Scroll.verticalNormalizedPosition = MathUtils.Clamp01(1f - (-y - viewportHeight / 2f) / (contentHeight - viewportHeight));
            }
        }

        /// <summary>
        /// Returns true when the panel was already selected and false after switching to it, which
        /// lets OPveLevel.Pressed start a battle only on a second tap.
        /// </summary>
        public bool Select(OPveLevel panel)
	    {
            if (_selected == panel)
            {
                return true;
            }

            if (_selected != null)
            {
                _selected.Selected(false);
            }

            _selected = panel;
            _selected.Selected(true);

            CampaignLevel level = _selected.Level;
            CampaignLevelStatus status = Share.User.Pve.LevelStatus(level);
            // Shows what is left to take. Example: 1000 gold in the level with 400 already stolen
            // shows 600; 1200 stolen is clamped to 0.
            PveGold.text = TimeUtils.ToStringWithSpaces(Math.Max(0, level.Resources[ResourceId.Gold] - status.Stolen[ResourceId.Gold]));
            PveSteam.text = TimeUtils.ToStringWithSpaces(Math.Max(0, level.Resources[ResourceId.Steam] - status.Stolen[ResourceId.Steam]));

            return false;
	    }
        #endregion

        #region [Actions]
        public override void OnSceneActivated()
		{
		}

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            // Refreshes on every activation, so progress and selection reflect any battle fought
            // since.
            if (value)
            {
                Set();
            }
        }

        private void StartBattle(System.Action battleStarter)
        {
            battleStarter();
        }

		public void OnPvp()
		{
		    StartBattle(StartPvp.StartPvpBattle);
            }

        public void OnClose()
        {
            Scene.Close();
        }

        public void PveBattle(CampaignLevel level)
        {
            // The first call's result decides whether to go on. The second call, with its last
            // argument true, runs only after the battle scene is prepared for this level.
            AttackResult result = Share.Client.Battle.PveAttack(level, false, false);
            if(result == AttackResult.Success){
                StartBattle(() =>
                {
                    Share.PrimaryScenes.BattleScene.PrepareForPve(level, false);
                    Share.Client.Battle.PveAttack(level, false, true);
                });
            }else{
                // On any other result, a message box explains why the attack cannot start.
                MessageBoxLayer.ShowCantAttack(result);
            }
        }

        #endregion
    }
}
