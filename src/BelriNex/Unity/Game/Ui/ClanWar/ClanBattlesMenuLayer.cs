/*
 * Popup listing the clan war battles between the current user and one other user. A single hidden
 * instance is created on the first Open and reused after that. Show fills ClanWarMenuElement slots
 * in battle order, hides the unused ones and opens the menu only when at least one battle matched.
 * UserId then reports the shown user, or ObjectId.None when no battle matched.
 */
using Common.Nexus;
using BelriNex.Model.ClanWar;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    using BelriNex.Unity.Game.Common;
    using ClanWar = Model.ClanWar.ClanWar;
    using Home;

    public class ClanBattlesMenuLayer : UserMenuLayerBase
    {
        public ClanWarMenuElement[] Battles;

        private ObjectId _userId;

        protected override ObjectId UserId
        {
            get
            {
                return _userId;
            }
        }

        private static ClanBattlesMenuLayer _instance;

        public static void Open(ClanWar war, ObjectId user, string username)
        {
            // A null war leaves any open popup as it is.
            if (war == null)
            {
                return;
            }

            if (_instance == null)
            {
                _instance = Share.UiLayerManager.InstantiateLayer<ClanBattlesMenuLayer>(LayerUiMode.Popup);    
                _instance.gameObject.SetActive(false);
            }

            _instance.Show(war, user, username);
        }

        public static void Close()
        {
            if (_instance != null)
            {
                _instance.CloseMenu();
            }
        }

        private void Show(ClanWar war, ObjectId user, string username)
        {
            var ind = 0;
            var me = Share.User.Id;
            for (var i = 0; i < war.Battles.Value.Count; i++)
            {
                var battle = war.Battles.Value[i];
                if (!ClanWarClientUtils.IsUsersBattle(battle, me, user))
                {
                    continue;
                }

                // If more battles match than there are slots, a warning is logged and the method
                // stops; the rest of the slots stay as they were and the menu is not opened.
                if (ind >= Battles.Length)
                {
                    Debug.LogWarningFormat("too many battles with users {0} and {1}, war {2}", user, me, war.Id);
                    return;
                }

                Battles[ind].gameObject.SetActive(true);
                var defenderInd = war.FindByDefender(battle.Defender);
                // Points come from the defender's entry, or 0 when FindByDefender gives a negative
                // index.
                var points = defenderInd < 0 ? 0 : war.FindDefender(defenderInd, battle.Defender).Points;
                var config = Share.ConfigCity;
                var rewardConfig = config.Raid.ClanWarRewardPoints[battle.Stars];
                // The reward row is picked by the battle's star count, and its Key scales the
                // points per 10000. Key 5000 and 300 points give 5000 * 300 / 10000 = 150.
                var ownPoints = rewardConfig.Key * points / 10000;
                Battles[ind++].UpdateLabels(battle, ownPoints);
            }

            var show = ind > 0;
            for (; ind < Battles.Length; ind++)
            {
                Battles[ind].gameObject.SetActive(false);
            }

            if (show)
            {
                OpenMenu();
                UserName.text = username;
                _userId = user;
            }
            else
            {
                _userId = ObjectId.None;
                UserName.text = string.Empty;
            }
        }
    }

}
