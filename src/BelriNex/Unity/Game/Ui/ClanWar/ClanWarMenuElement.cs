/*
 * Shows one clan war battle as a menu row and gates its replay and share actions. UpdateLabels
 * fills the stars, the unit panels, the background colour and the score, then keeps the battle id,
 * logic value and sign sum for later. ReplayAvailable compares the stored values with the current
 * client config, and it runs both when the row is filled and again on each button click. The
 * buttons therefore act on the config as it is at click time, and both click handlers close the
 * clan battles menu afterwards.
 */
using System.Linq;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarMenuElement : MonoBehaviour
    {
        public TextMeshProUGUI ScoreLabel;
        public Transform StarsRoot;
        public Transform UnitsRoot;
        public Image Background;
        public GameObject ReplayButton;
        public GameObject ShareButton;
        public GameObject NoReplay;

        private global::Common.Nexus.ObjectId _battleId;
        private int _battleLogic;
        private uint _sum;

        /// <summary>
        /// Skips weapons whose Count is zero or less and takes one pooled panel per remaining
        /// weapon, parented under UnitsRoot without keeping world position. Panels for
        /// clan-supplied units are marked with SetClan(true) so they look different from the
        /// attacker's own units.
        /// </summary>
        private void SetWeapons(Model.Types.Weapon[] weapons, bool clan)
        {
            foreach (var weapon in weapons)
            {
                if (weapon.Count > 0)
                {
                    var graphicsObject = PoolUtils.GetFromUiPool(
                        Share.PrefabLinks.UiLinks.UnitPanelWithHeaderPrefab);
                    var weaponPanel = graphicsObject.GetComponent<WeaponPanelScript>();
                    weaponPanel.SetFromWeapon(weapon);
                    if (clan)
                    {
                        weaponPanel.SetClan(true);
                    }
                    graphicsObject.transform.SetParent(UnitsRoot, false);
                }
            }
        }

        public void UpdateLabels(Model.ClanWar.ClanWarBattle battle, int points)
        {
            // Stars fill in child order: with battle.Stars = 2 and three star children, indexes 0
            // and 1 get SmallStars[1] and index 2 gets SmallStars[0].
            var starIndex = 0;
            foreach (Transform star in StarsRoot)
            {
                var image = star.GetComponent<Image>();
                image.sprite = Share.PrefabLinks.UiLinks.Sprites.SmallStars[
                    starIndex++ >= battle.Stars ? 0 : 1];
            }

            // Earlier panels go back to the pool first, so a reused row does not pile up units
            // from a previous battle.
            Share.Pools.UiPool.AllChildrenToPool(UnitsRoot);

            // Used units are added before clan units, so the clan units always come last in
            // UnitsRoot.
            SetWeapons(battle.UsedUnits, false);
            SetWeapons(battle.ClanUnits, true);

            // The row is green when the current user attacked and red otherwise, which covers both
            // being attacked and a battle viewed for another member.
            Background.color = battle.Attacker == Share.User.Id
                ? ConfigGraphics.UiGradientGreenColor
                : ConfigGraphics.UiGradientRedColor;

            ScoreLabel.text = points.ToString();

            // These three values are the only state the click handlers rely on.
            _battleId = battle.Battle;
            _battleLogic = battle.Logic;
            _sum = (uint)battle.ConfigSignsSum;

            var available = ReplayAvailable();
            ActivateReplayButtons(available);
        }

        private bool ReplayAvailable()
        {
            // Any battle whose logic value is below 10 never has a replay, whatever the config
            // holds.
            if (_battleLogic < 10)
            {
                return false;
            }
            var signs = Share.Client.Config.Config.Signs;
            // The uint sum is computed in C#'s default unchecked context, so it wraps modulo 2^32
            // and is compared to the stored value after that wrap.
            var sum = signs.Aggregate<uint, uint>(0, (current, sign) => current + sign);
            return sum == _sum;
        }

        private void ActivateReplayButtons(bool replayAvailable)
        {
            ReplayButton.gameObject.SetActive(replayAvailable);
            // Sharing also needs the user to belong to a clan, so a clanless user sees a replay
            // button but no share button.
            ShareButton.SetActive(replayAvailable && !Share.User.Clan.Empty);
            NoReplay.SetActive(!replayAvailable);
        }

        public void OnReplayButtonClick()
        {
            // The check is repeated because the config may have changed since the row was filled;
            // if it fails, the buttons switch to the no-replay state instead.
            if (ReplayAvailable())
            {
                Share.PrimaryScenes.ShowBattleScene().Replay(_battleId);
            }
            else
            {
                ActivateReplayButtons(false);
            }

            ClanBattlesMenuLayer.Close();
        }

        public void OnShareButtonClick()
        {
            if (ReplayAvailable())
            {
                // The entered text is sent to clan chat together with the stored battle id.
                MessageBoxLayer.ShowInputTextDialog(global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.Header"), global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.Placeholder"), text => Share.Client.Clan.ChatReplay(text, _battleId), global::Unity.Localization.LangUtils.Lang("Journal.ShareReplay.ActionText"));
            }
            else
            {
                ActivateReplayButtons(false);
            }

            ClanBattlesMenuLayer.Close();
        }
    }
}
