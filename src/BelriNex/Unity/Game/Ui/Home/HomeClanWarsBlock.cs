/*
 * Manages the clan war button on the home screen: its badge count, a one-line tip and what a tap
 * does. UpdateUnseen counts 2 for a war not yet recorded on the user, otherwise 2 minus the
 * attacks used, and shows the new-war tip only while the full count remains and the tip was not
 * dismissed. OnClanBattle checks the clan and war eligibility, offers to turn war mode on when the
 * clan has it off, and otherwise opens the clan wars scene. JoinClanWars freezes the UI, fetches
 * the clan profile, enables war in its options and opens the scene after a successful reply.
 */
using System;
using Common.Nexus;
using BelriNex.Client;
using BelriNex.Model.Clan;
using Unity.Localization;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 649
namespace BelriNex.Unity.Game.Ui.Home
{
    public class HomeClanWarsBlock : MonoBehaviour
    {
        public GameObject UnseenObj;
        public Transform TipParentTransform;
        public Image ButtonImage;
        public Image IconImage;

        private UnseenNotifierIndicator _unseenIndicator;
        private TipPanelController _tipPanel;
        private bool _alreadySeenCurrentTip;
        /// <summary>
        /// Last text handed to the tip panel; the panel is touched only when the computed text
        /// changes.
        /// </summary>
        private string _prevText;
        /// <summary>
        /// Remaining war attacks shown on the badge; 0 when no war is running.
        /// </summary>
        private int _count;

        public void Awake()
        {
            _unseenIndicator = UnseenObj.GetComponentInChildren<UnseenNotifierIndicator>();
            Lang.Instance.LanguageChanged += OnLanguageChanged;
        }

        public void OnEnable()
        {
            UpdateUnseen();
        }

        public void HideCurrent()
        {
            if(!gameObject.activeSelf || _tipPanel == null)
                return;
            _tipPanel.UpdateText(null);
            // Dismissing at the full count marks the tip as seen, and it stays hidden until the
            // count drops below 2, which clears the flag.
            if (_count >= 2)
                _alreadySeenCurrentTip = true;
        }

        public void UpdateUnseen()
        {
            if(!gameObject.activeSelf)
                return;
            _count = 0;
            string txt = null;

            if (Share.User != null && Share.User.Clan.Valid)
            {
                var warStatus = Share.Client == null || Share.Client.Clan == null ? null : Share.Client.Clan.War;
                // A war counts only until its end time, compared in server time.
                if (warStatus != null && warStatus.End >= Share.Client.ClientToServerTime(DateTime.UtcNow))
                {
                    // Example: the stored war with 1 attack used gives 2 - 1 = 1, so no tip; a
                    // different end time means a new war and a count of 2.
                    _count = warStatus.End != Share.User.ClanWarEnd ? 2 : 2 - Share.User.ClanWarAttacks;
                    txt = _count < 2 || _alreadySeenCurrentTip ? null : "ClanWar.NewWarTip".Lang();
                }
            }

            if (_count < 2)
                _alreadySeenCurrentTip = false;
            _unseenIndicator.SetCount(_count);

            if (_prevText != txt)
            {
                _prevText = txt;
                if (_tipPanel == null)
                {
                    CreateTipPanel();
                }

                if (_tipPanel != null)
                {
                    _tipPanel.UpdateText(_prevText);
                }
            }
        }
        
        private void CreateTipPanel()
        {
            if (_tipPanel == null)
            {
                var tipPanel = Share.PrefabLinks.UiLinks.TipPanel;
                if (tipPanel != null)
                {
                    _tipPanel = Instantiate(tipPanel).GetComponent<TipPanelController>();
                    TipParentTransform.gameObject.SetActive(true);
                    _tipPanel.transform.SetParent(TipParentTransform, false);
                    _tipPanel.TipText.transform.localScale = TipParentTransform.localScale;
                    // Clicking the tip only dismisses it.
                    _tipPanel.SetAction(HideCurrent);
                }
            }
        }

        public void UpdateEnabled()
        {
            var need = NeedClanWarButton();
            // Cyan marks the button as not usable; white means NeedClanWarButton passed.
            ButtonImage.color = need ? Color.white : Color.cyan;
            IconImage.color = need ? Color.white : Color.cyan;
            if(!need)
            {
                if(_count > 0)
                    UpdateUnseen();
            }
        }

        /// <summary>
        /// True for leaders and vice leaders, during a running war, or when the clan info has the
        /// war option on; false without a valid clan.
        /// </summary>
        public bool NeedClanWarButton()
        {
            if (!Share.User.Clan.Valid)
                return false;
            if (Share.User.ClanRank == ClanRank.Leader || Share.User.ClanRank == ClanRank.ViceLeader) // can be used to change options
                return true;
            if (Share.Client.Clan.WarNow) // already waring? people can't leave
                return true;
            // war option is active
            var clanInfo = Share.Client.Info.Clan.Get(Share.User.Clan, true);
            return clanInfo != null && clanInfo.War;
        }

        private void OnLanguageChanged()
        {
            if(_tipPanel != null && _tipPanel.gameObject.activeSelf)
                _tipPanel.TipText.text = "ClanWar.NewWarTip".Lang();
        }

        public void OnClanBattle()
        {
            var clanId = Share.User.Clan;
            if (!clanId.Valid)
            {
                MessageBoxLayer.Warning("MessageBox.ClanHelp.NoWars1".Lang(), true);
                return;
            }
            var clanInfo = Share.Client.Info.Clan.Get(Share.User.Clan, true);
            if(clanInfo == null)
                return;
            if (!NeedClanWarButton())
            {
                MessageBoxLayer.Warning("MessageBox.ClanHelp.NoWars2".Lang(), true);
                return;
            }
            // War mode is off and no war is running, so a confirmation dialog comes first, with
            // JoinClanWars as its action.
            if(!clanInfo.War && !Share.Client.Clan.WarNow)
            {
                MessageBoxLayer.ShowConfirmationDialog("ClanWar.Header".Lang(), "ClanWar.Want".Lang(), JoinClanWars);
                return;
            }
            ShareUtils.Push(Share.PrimaryScenes.ClanWars);
            HideCurrent();
        }

        /// <summary>
        /// Handles the profile reply: sets War in the clan's options and sends them. Any reply
        /// unfreezes the UI, and the scene opens only on success while the home scene is still
        /// active.
        /// </summary>
        public void JoinClanWars(Model.Clan.Clan clan)
        {
            var opt = clan.Options;
            opt.War = true;
            Share.Client.Clan.ChangeOptions(opt, reply =>
            {
                Share.UiEngine.Freezer.Unfreeze(Freezer.Id.ClanWarRequested);
                if (reply == ClanReply.Success && Share.PrimaryScenes.HomeScene.Active)
                {
                    ShareUtils.Push(Share.PrimaryScenes.ClanWars);
                }
            });
        }

        /// <summary>
        /// Freezes the UI under ClanWarRequested; the options reply in the other overload unfreezes
        /// it.
        /// </summary>
        public void JoinClanWars()
        {
            Share.UiEngine.Freezer.Freeze(Freezer.Id.ClanWarRequested, true);
            Share.Client.Info.RequestClanProfile(Share.User.Clan, JoinClanWars);
        }
    }
}
