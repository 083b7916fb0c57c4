/*
 * Runs the clan war screen shown between wars. It has a countdown to the next war, an invite
 * panel, the reserve screen and ratings. While the layer is active it listens for clan info
 * updates, so the invite panel appears or hides as the member count changes. Inviting is checked
 * against the user's clan rank before the invite dialog opens.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using Unity.GameEngine;
using Unity.Localization;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Ui.ClanWar
{
    public class ClanWarsNoWarLayer : UiLayerBase
    {
        public CountDownTimerScript NextWarTimer;
        public GameObject InvitePanel;

        private LayeredScene<ClanWarsReserveLayer> _reserve;

        public void Set(DateTime nextWarTime)
        {
            Set(nextWarTime, null);
        }

        public void Set(DateTime nextWarTime, Action onZero)
        {
            // The one-argument overload passes null, so the timer then has no action to run when
            // it reaches zero.
            NextWarTimer.SetAction(onZero).Set(nextWarTime);
        }

        protected override void ActiveChanged(bool value)
        {
            // The subscription lasts only while the layer is active. The panel is refreshed on
            // activation because updates made while inactive were not received.
            if (value)
            {
                UpdateInvitePanel();
                Share.Client.Info.Clan.Updated += OnClanUpdated;
            }
            else
            {
                Share.Client.Info.Clan.Updated -= OnClanUpdated;
            }
        }

        protected override bool HaveCloseAnimation
        {
            get { return false; }
        }

        public void OnInviteButtonClick()
        {
            // Users whose rank does not allow inviting get a localized warning instead of the
            // dialog.
            if (ClanPermissions.CanInvite(Share.User.ClanRank))
            {
                MessageBoxLayer.ShowClanInviteForChat();
            }
            else
            {
                MessageBoxLayer.Warning("MessageBox.InviteUser.Denied".Lang(), true);
            }
        }

        /// <summary>
        /// The clan war reserve, which can be changed only between wars; its screen is built once.
        /// </summary>
        public void OnReserveButtonClick()
        {
            if (_reserve == null)
                _reserve = new LayeredScene<ClanWarsReserveLayer>(Share.UiLayerManager, "ClanWarsReserve", BackingSceneMode.Transparent, LayerUiMode.Base);
            ShareUtils.Push(_reserve);
        }

        public void OnRatingsButtonClick()
        {
            Share.PrimaryScenes.ClanWars.ShowRatings();
        }

        private void UpdateInvitePanel()
        {
            InvitePanel.SetActive(NotEnoughPlayersInClan());
        }

        /// <summary>
        /// Any clan update refreshes the panel, not only updates to the user's own clan.
        /// </summary>
        private void OnClanUpdated(ObjectId clan, ClanInfo info)
        {
            UpdateInvitePanel();
        }

        public bool NotEnoughPlayersInClan()
        {
            var clanInfo = Share.Client.Info.Clan.Get(Share.User.Clan, true);

            // With no clan info loaded the result is false and the invite panel stays hidden. For
            // example, a clan of 5 members shows it and one of 8 hides it.
            return clanInfo != null && clanInfo.Members < 8;
        }
    }
}
