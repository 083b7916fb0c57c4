/*
 * Shows one shared popup menu, either for a clan member with info, visit and clan war attack
 * options, or for a clan with a view button. The static OpenMenu overloads create the instance on
 * first use, fill it and call ShowMenu, which selects the menu in the EventSystem. Update then
 * closes the menu once the selection moves outside it. ShowingUserId lets other code ask which
 * user the open menu belongs to.
 */
using System.Linq;
using Common.Nexus;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ClanMemberMenuLayer : UserMenuLayerBase
    {
        public LeagueIcon LeagueIcon;
        public GameObject Line;
        public TextMeshProUGUI EarnScoresText;
        public GameObject AttackButton;

        private ObjectId _clanId;
        /// <summary>
        /// A single instance is created lazily and reused for every opening.
        /// </summary>
        private static ClanMemberMenuLayer _instance;
        protected override ObjectId ClanId { get { return _clanId; } }

        private static void Init()
        {
            if (_instance == null)
            {
                _instance = Share.UiLayerManager.InstantiateLayer<ClanMemberMenuLayer>(LayerUiMode.Popup);
                // The new layer starts hidden until ShowMenu opens it.
                _instance.gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            var currentObj = Share.UiEngine.EventSystem.currentSelectedGameObject;

            if (currentObj != gameObject)
            {
                // If the selection is cleared or leaves the parent's hierarchy, the menu closes;
                // if it lands on one of those objects, the menu takes the selection back so a
                // later click elsewhere is still detected.
                if (currentObj == null || !transform.parent.AllChildren(true).Contains(currentObj))
                {
                    CloseMenu();
                }
                else
                {
                    Share.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
                }
            }
        }

        public static void OpenMenu(UserLabelScript userLabelScript, int pts, Vector2 pos, bool rightSide)
        {
            // No menu is offered for a missing label or for the player's own user.
            if (userLabelScript == null || userLabelScript.GetUserId() == Share.Client.Auth.User)
            {
                return;
            }

            Init();
            _instance.UserLabelScript = userLabelScript;
            _instance.ShowMenu(pos, rightSide, true, pts);
        }

        public static void OpenMenu(ObjectId clanId)
        {
            if (clanId == ObjectId.None)
            {
                return;
            }
            Init();
            _instance._clanId = clanId;
            _instance.UserLabelScript = null;
            // The clan variant opens at the current mouse position with the user elements hidden.
            _instance.ShowMenu(Input.mousePosition, false, false);
        }

        public static void Close()
        {
            if (_instance != null)
            {
                _instance.CloseMenu();
            }
        }

        private void ShowMenu(Vector2 pos, bool rightSide, bool userElementsActive, int pts = 0)
        {
            // Returns early when the user variant is requested without a user label set.
            if (userElementsActive && UserLabelScript == null) return;

            if (UserName != null)
            {
                UserName.gameObject.SetActive(userElementsActive);
                LeagueIcon.gameObject.SetActive(userElementsActive);
                if (userElementsActive && UserLabelScript != null)
                {
                    UserName.text = UserLabelScript.Username.text;
                    LeagueIcon.SetLeague(UserLabelScript.UserInfo.League);
                }
            }
            InfoButton.SetActive(userElementsActive);
            VisitButton.SetActive(userElementsActive);
            ViewClanButton.SetActive(!userElementsActive);
            Line.SetActive(userElementsActive);
            Model.ClanWar.ClanWar war = Share.PrimaryScenes.ClanWars.MyClanWar;
            // err stays null in the clan variant; for a user, the user-specific check runs first
            // and the general war check is used only when that returns null.
            string err = UserLabelScript == null ? null : (ClanWarClientUtils.CanAttackUser(war, UserLabelScript.GetUserId()) ?? ClanWarClientUtils.CanAttack(war));

            EarnScoresText.gameObject.SetActive(userElementsActive);
            if (err != null)
            {
                EarnScoresText.text = err;
            }
            else
            {
                EarnScoresText.text = LangUtils.Lang("ClanWar.EarnScores", pts, "<sprite=\"TextImages\" name=\"clanScore\">");
            }
            // Attack is offered only in the user variant, and only when neither check reported an
            // error.
            AttackButton.SetActive(userElementsActive && err == null);
            OpenMenu(pos, !rightSide ? Side.Left : Side.Right);
            // Selecting the menu here gives Update a starting point for detecting clicks outside
            // it.
            Share.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
        }

        public void OnAttackButtonClick()
        {
            // Relies on UserLabelScript, which ShowMenu has set whenever the attack button is
            // visible.
            Share.PrimaryScenes.ClanWars.Attack(UserLabelScript.GetUserId());
            CloseMenu();
        }

        public override void OnVisitButtonClick()
        {
            Share.PrimaryScenes.ShowSeeUser(UserLabelScript.GetUserId(), false);
            CloseMenu();
        }

        public static ObjectId ShowingUserId()
        {
            // Returns ObjectId.None when no menu exists, when it is closed, or when it shows a
            // clan.
            return _instance != null && _instance.Active && _instance.UserLabelScript != null ? _instance.UserLabelScript.GetUserId() : ObjectId.None;
        }
    }
}
