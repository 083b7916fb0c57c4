/*
 * Drives the clan war attack layer, passing setup and selection to its ClanWarShieldAnimator. It
 * also picks which hint is shown: choose a clan, choose a player, or none. Init must come before
 * Set, because Set fills shields that Init creates.
 */
using System;
using BelriNex.Model.ClanWar;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using Common.Nexus;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarsAttackLayer : UiLayerBase
    {
        public GameObject IslandsPrefab;
        public GameObject UserInfoPrefab;
        public ClanWarShieldAnimator ClanShields;

        public TextMeshProUGUI HintClan;
        public TextMeshProUGUI HintPlayer;

        private Model.ClanWar.ClanWar _myClanWar;

        public void Set(Model.ClanWar.ClanWar myClanWar)
        {
            _myClanWar = myClanWar;
            ClanShields.Set(myClanWar);
        }

        public void Init(Action<ObjectId> selectClanAction)
        {
            ClanShields.Init(selectClanAction);
        }

        protected override bool HaveCloseAnimation
        {
            get { return false; }
        }

        /// <summary>
        /// With a clan selected, the player hint shows only when CanAttack returns an empty or null
        /// message; otherwise both hints are hidden. With no clan selected, the clan hint is shown
        /// instead.
        /// </summary>
        public void SelectClan(ObjectId clanId)
        {
            ClanShields.SelectClan(clanId);
            if (clanId.Valid)
            {
                var error = _myClanWar.CanAttack();
                if (String.IsNullOrEmpty(error))
                {
                    HideHint(HintClan.gameObject);
                    ShowHint(HintPlayer.gameObject);
                }
                else
                {
                    HideHint(HintClan.gameObject);
                    HideHint(HintPlayer.gameObject);
                }
            }
            else
            {
                HideHint(HintPlayer.gameObject);
                ShowHint(HintClan.gameObject);
            }
        }

        /// <summary>
        /// The scale-up animation restarts only when the hint was hidden. Repeated selections
        /// therefore do not replay it on a hint already on screen.
        /// </summary>
        private static void ShowHint(GameObject hintObj)
        {
            if (!hintObj.activeSelf)
            {
                hintObj.SetActive(true);
                hintObj.GetComponent<BelriNex.Unity.Game.Components.AnimScaleUp>().Restart();
            }
        }

        private static void HideHint(GameObject hintObj)
        {
            hintObj.SetActive(false);
        }

        public void OnRatingsButtonClick()
        {
            Share.PrimaryScenes.ClanWars.ShowRatings();
        }

        public void SelectNone()
        {
            SelectClan(ObjectId.None);
        }

        public void ResetPos()
        {
            ClanShields.ResetPos();
        }
    }
}
