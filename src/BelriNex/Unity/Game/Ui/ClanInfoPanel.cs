/*
 * Shows one clan's profile in a window and keeps it current. SetClan(ObjectId) blanks the labels
 * when the clan differs from the last one, starts the icon load, asks the server for the profile,
 * registers the panel with UserLabelUpdater and shows a loading indicator. The reply lands in
 * SetClan(Clan), which fills the labels and picks the buttons. Clan events are subscribed only
 * while the shown clan is the user's own; Resubscribe checks this on every SetClan and every
 * ClanChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Common.Localization;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using BelriNex.Unity.Game.Ui.Scroll;
using BelriNex.Unity.Game.Ui.Home;

namespace BelriNex.Unity.Game.Ui
{
    public class ClanInfoPanel : WindowContentPanel, IUserLabel
    {
        public TextMeshProUGUI ClanLevel;
        public TextMeshProUGUI ClanName;
        public Image ClanIcon;
        public ClanLeagueIcon ClanLeague;

        public ParameterBar ParameterBar;
        public TextMeshProUGUI Members;
        public TextMeshProUGUI TotalHonor;
        public GameObject WarsRatingRoot;
        public TextMeshProUGUI TotalWarsRating;
        public TextMeshProUGUI ClanType;
        public TextMeshProUGUI HonorRequired;
        public TextMeshProUGUI ClanWarParticipant;
        public TextMeshProUGUI Location;
        public TextMeshProUGUI Description;
        public GameObject ClanAffiliationButton;
        public GameObject ClanMailButton;
        public GameObject ClanChangeButton;

        public Transform ClanMembersList;
        public ClanMembersScrollOptimizer ScrollOptimizer;

        public Action OnClanPerksAction;

        private ObjectId _clanId;
        private Clan _clanProfile;
        /// <summary>
        /// Clan whose events this panel is wired to, or ObjectId.None when unwired. Comparing it
        /// with _clanId keeps Subscribe from adding the same handlers twice.
        /// </summary>
        private ObjectId _subscribedClanId;

        private bool _inited;

        private ClanInfoPanel()
            : base(PanelType.ClanInfo)
        {
        }

        /// <summary>
        /// Drops the loading indicator if the panel is hidden before the profile reply arrives.
        /// </summary>
        private void OnDisable()
        {
            Share.UiEngine.Freezer.HideLoading(01);
        }

        public void OnExit()
        {
            Share.ImageManager.UnloadClanIconImages(ClanIcon);
        }

        public override void FillPanel(ObjectId id, int activeTab = -1)
        {
            SetClan(id);
        }

        /// <summary>
        /// Example: opening the user's clan A subscribes and sets _subscribedClanId to A, opening
        /// another clan B unsubscribes through the else branch, and reopening A subscribes again.
        /// Init hooks this method to ClanChanged, so joining or leaving while the panel is open
        /// also adds or drops the handlers.
        /// </summary>
        private void Resubscribe()
        {
            if (_clanId == Share.User.Clan)
            {
                // update subscribe
                if (_subscribedClanId != _clanId)
                {
                    if (_subscribedClanId.Valid)
                    {
                        Unsubscribe();
                    }

                    if (_clanId.Valid)
                    {
                        Subscribe();
                    }
                }
            }
            else if (_subscribedClanId.Valid)
            {
                Unsubscribe();
            }
        }

        /// <summary>
        /// The _inited flag keeps ClanChanged += Resubscribe from being added again on later
        /// SetClan calls. The buttons start hidden and are shown only by SetClan(Clan), once the
        /// profile is known.
        /// </summary>
        private void Init()
        {
            if (_inited)
            {
                return;
            }

            Share.Client.Clan.ClanChanged += Resubscribe;
            ScrollOptimizer.Init();
            HeaderLang = "ClanInfo.Header";

            ClanAffiliationButton.SetActive(false);
            ClanChangeButton.SetActive(false);
            ClanMailButton.SetActive(false);

            _inited = true;
        }

        private void SetClan(ObjectId clanId)
        {
            Init();

            // Previous clan id. It decides whether stale labels must be cleared and tells
            // UserLabelUpdater which registration this one replaces.
            var updating = _clanId;
            _clanId = clanId;
            Resubscribe();

            if (ClanLeague != null)
            {
                // Hidden on every load and shown again only by ShowClanLeague when a league above
                // zero is known, so a previous clan's league does not carry over.
                ClanLeague.gameObject.SetActive(false);
            }

            if (updating != _clanId)
            {
                // Reloading the same clan keeps the old text until the reply arrives. An empty
                // string is not null, so the wars rating row stays visible with blank text.
                SetLabels(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                          new List<ClanMember>());
            }

            Share.ImageManager
                 .LoadClanIconImages(ClanIcon, () =>
                 {
                     // this will show window when image will be already loaded
                     gameObject.SetActive(true);
                 });

            // The method group binds to the SetClan(Clan) overload, which receives the profile
            // reply.
            Share.Client.Info.RequestClanProfile(clanId, SetClan);

            UserLabelUpdater.Instance.RegisterClan(clanId, this, updating);

            Share.UiEngine.Freezer.SetLoadingTimeout(0.2f);
            Share.UiEngine.Freezer.ShowLoading(1);
        }

        /// <summary>
        /// ClanLevel is always blanked. A null clanWarRating hides the wars rating row; any other
        /// string, even an empty one, shows it.
        /// </summary>
        private void SetLabels(
            string clanName, string membersNum, string rating, string clanWarRating, string clanType, string minRating, string clanWarParticipant, string location, string description,
            List<ClanMember> members)
        {
            ClanLevel.text = string.Empty;
            ClanName.text = clanName;
            Members.text = membersNum;
            TotalHonor.text = rating;

            if (clanWarRating == null)
            {
                WarsRatingRoot.SetActive(false);
            }
            else
            {
                TotalWarsRating.text = clanWarRating;
                WarsRatingRoot.SetActive(true);
            }

            ClanType.text = clanType;
            HonorRequired.text = minRating;
            ClanWarParticipant.text = clanWarParticipant;
            Location.text = location;
            Description.text = StringUtils.RemoveTextMeshProTags(description, false);

            ScrollOptimizer.SetItems(_clanId, members);
        }

        private void SetClan(Clan clanProfile)
        {
            Share.UiEngine.Freezer.HideLoading(01);
            _clanProfile = clanProfile;
            
            ClanIconHelper.SetImage(ClanIcon, clanProfile.Options.Icon);
            ShowClanLeague(clanProfile);

            var clanName = _clanProfile.Options.Name;
            if (Share.IsDebug)
            {
                clanName += " " + _clanId;
            }

            var clanType = _clanProfile.Options.Open ? LangUtils.Lang("ClanInfo.Type.Anyone") : LangUtils.Lang("ClanInfo.Type.InviteOnly");
            // There are three outcomes. If wars are off, the "No" text is shown. If wars are on
            // and ClanWarRating is above 0, the place is shown, so PlaceInRating 7 shows "#7". If
            // wars are on with no War data or a rating of 0, the "Yes" text is shown.
            var clanWarParticipant = clanProfile.Options.War
                                         ? clanProfile.War != null && clanProfile.War.ClanWarRating > 0
                                               ? "#" + clanProfile.War.PlaceInRating
                                               : LangUtils.Lang("ClanInfo.ClanWarsYes")
                                         : LangUtils.Lang("ClanInfo.ClanWarsNo");
            // Null unless wars are enabled and War data exists; SetLabels hides the rating row on
            // null.
            var clanWarRating = clanProfile.Options.War &&
                                clanProfile.War != null
                                    ? clanProfile.War.ClanWarRating.ToStringWithSpaces()
                                    : null;
            // Members reads as a count over the literal 50, so 23 members shows "23/50". The
            // member list is copied into a new List before it is passed on.
            SetLabels(clanName, string.Format("{0}/{1}", _clanProfile.Members.Count, 50), _clanProfile.Rating.ToStringWithSpaces(), clanWarRating, clanType,
                      _clanProfile.Options.MinRating.ToStringWithSpaces(), clanWarParticipant, Countries.Name(clanProfile.Options.Country), clanProfile.Options.Description,
                      new List<ClanMember>(clanProfile.Members));

            var userClanId = Share.User.Clan;
            // Shown as Join when the user has no clan and as Leave on the user's own clan. A
            // member of a different clan gets no button.
            ClanAffiliationButton.SetActive(userClanId == ObjectId.None || userClanId == _clanId);
            if (ClanAffiliationButton.activeSelf)
            {
                ClanAffiliationButton.FindComponentRecursive<TextMeshProUGUI>().text = userClanId == ObjectId.None ?
                    LangUtils.Lang("ClanInfo.Join") : LangUtils.Lang("ClanInfo.Leave");
            }

            // Both buttons need this to be the user's own clan. Mail also needs the rank to pass
            // ClanPermissions.CanSendMail; change needs Leader.
            ClanMailButton.SetActive(userClanId == _clanId && ClanPermissions.CanSendMail(Share.User.ClanRank));
            ClanChangeButton.SetActive(userClanId == _clanId && Share.User.ClanRank == ClanRank.Leader);
        }

        public override void RestoreFromContext(WindowContext windowContext)
        {
            SetClan(windowContext.ObjectId);
        }

        /// <summary>
        /// Joining requires the clan bunker building at level 1 or above; a user who already has a
        /// clan gets the leave dialog instead.
        /// </summary>
        public void OnClanAffiliationButton()
        {
            if (Share.User.Clan.Empty)
            {
                var bunker = Share.City.Buildings.FindByDescripition(Share.ConfigCity.Building[SpecialBuilding.ClanBunker]);
                if (bunker == null || bunker.Level < 1)
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.JoinClan.NoBunker"), true);
                    return;
                }

                // An open clan is joined right away, with no throttling.
                if (_clanProfile.Options.Open)
                {
                    Share.Client.Clan.Join(_clanId, 0, JoinClanReplyHandler);
                }
                else
                {
                    // Invite-only requests are throttled per clan through PlayerPrefs, which holds
                    // the UTC ticks of the last request. timeLeft holds the time elapsed since
                    // then; a missing, unparsable or non-positive value gives TimeSpan.MaxValue.
                    // Example: a request stored 2 days ago shows the already-sent warning, while
                    // one stored 4 days ago lets a new request through.
                    var key = "JoinClan" + _clanId;
                    var requestTime = PlayerPrefs.GetString(key, string.Empty);
                    long ticks;
                    TimeSpan timeLeft;
                    if (!string.IsNullOrEmpty(requestTime) && long.TryParse(requestTime, out ticks) && ticks > 0)
                    {
                        timeLeft = DateTime.UtcNow - new DateTime(ticks);
                    }
                    else
                    {
                        timeLeft = TimeSpan.MaxValue;
                    }

                    if (timeLeft.TotalDays > 3)
                    {
                        Share.Client.Clan.Join(_clanId, 0, JoinClanReplyHandler);
                        // The timestamp is stored right after the call, without waiting for
                        // JoinClanReplyHandler.
                        PlayerPrefs.SetString(key, DateTime.UtcNow.Ticks.ToString());
                    }
                    else
                    {
                        MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.JoinClan.RequestAlreadySent"), true);
                    }
                }
            }
            else
            {
                // The callback passes true as Warning's flag for every reply other than Success.
                MessageBoxLayer.ShowLeaveClanDialog(reply =>
                {
                    MessageBoxLayer.Warning(LeaveClanReplyLang(reply), reply != ClanReply.Success);
                }, _clanProfile.Options.Name);
            }
        }

        /// <summary>
        /// A visible panel reloads the whole profile. A hidden one only rechecks subscriptions,
        /// which drops the handlers once the shown clan is no longer the user's.
        /// </summary>
        private void UpdatePanel()
        {
            if (gameObject.activeInHierarchy)
            {
                SetClan(_clanId);
            }
            else
            {
                Resubscribe();
            }
        }

        public void OnMemberChanged(ClanMember clanMember)
        {
            UpdatePanel();
        }

        public void OnMemberRemoved(ObjectId id)
        {
            UpdatePanel();
        }

        private void Subscribe()
        {
            _subscribedClanId = _clanId;
            Share.Client.Clan.ClanChanged += UpdatePanel;
            Share.Client.Clan.MemberChanged += OnMemberChanged;
            Share.Client.Clan.MemberRemoved += OnMemberRemoved;
        }

        private void Unsubscribe()
        {
            _subscribedClanId = ObjectId.None;
            Share.Client.Clan.ClanChanged -= UpdatePanel;
            Share.Client.Clan.MemberChanged -= OnMemberChanged;
            Share.Client.Clan.MemberRemoved -= OnMemberRemoved;
        }

        /// <summary>
        /// On success the refresh re-runs SetClan, so the affiliation button becomes Leave.
        /// </summary>
        private void JoinClanReplyHandler(ClanReply reply)
        {
            MessageBoxLayer.ShowJoinClanReply(reply, _clanProfile.Options.Name);
            if (reply == ClanReply.Success)
            {
                UpdatePanel();
            }
        }

        /// <summary>
        /// On Success this also closes the InfoAndRatings scene before the text is built. Denied
        /// and unknown replies are logged and share the generic failure text.
        /// </summary>
        private string LeaveClanReplyLang(ClanReply reply)
        {
            switch (reply)
            {
                case ClanReply.Success:
                    Share.PrimaryScenes.InfoAndRatings.Close();
                    return LangUtils.Lang("MessageBox.LeaveClan.Success", _clanProfile.Options.Name);

                case ClanReply.NoSuchMember:
                    return LangUtils.Lang("MessageBox.LeaveClan.NoSuchMember", _clanProfile.Options.Name);

                case ClanReply.Denied:
                    Debug.LogError("The player can't leave clan because he is denied. It's strange.");
                    return LangUtils.Lang("MessageBox.LeaveClan.Failed");

                default:
                    Debug.LogWarningFormat("Unhandled leaveClanReply: {0}", reply);
                    return LangUtils.Lang("MessageBox.LeaveClan.Failed");
            }
        }

        private static void SendClanMail(string text)
        {
            Share.Client.Clan.Mail(text, r =>
            {
                MessageBoxLayer.Warning(ClanMailReplyLang(r), r != ClanReply.Success);
            });
        }

        /// <summary>
        /// TooLong is given 2000, the same limit OnClanMailButton passes to the input dialog.
        /// </summary>
        private static string ClanMailReplyLang(ClanReply reply)
        {
            switch (reply)
            {
                case ClanReply.Success:
                    return LangUtils.Lang("MessageBox.ClanMail.Success");

                case ClanReply.TooLong:
                    return LangUtils.Lang("MessageBox.ClanMail.TooLong", 2000);

                case ClanReply.TooShort:
                    return LangUtils.Lang("MessageBox.ClanMail.TooShort");

                case ClanReply.Denied:
                    return LangUtils.Lang("MessageBox.ClanMail.Denied");

                default:
                    UnityEngine.Debug.LogWarning("Unhandled clan mail ClanReply: " + reply);
                    return LangUtils.Lang("MessageBox.ClanMail.Failed");
            }
        }

        public override WindowContext GetContext()
        {
            var result = new WindowContext
                             {
                                 ObjectId = _clanId
                             };
            return result;
        }

        public void OnClanPerksButton()
        {
            if (OnClanPerksAction != null)
            {
                OnClanPerksAction();
            }
        }

        public void OnClanMailButton()
        {
            var header = LangUtils.Lang("ClanInfo.ClanMailHeader");
            var placeholder = LangUtils.Lang("ClanInfo.ClanMailPlaceholder");
            MessageBoxLayer.ShowInputTextDialog(header, placeholder, SendClanMail, LangUtils.Lang("ClanInfo.ClanMailActionText"), 2000);
        }

        public void OnClanChangeButton()
        {
            Share.PrimaryScenes.ShowChangeClan(_clanProfile);
        }

        /// <summary>
        /// Label refresh path: it updates only the name, icon and league from ClanInfo and leaves
        /// the other labels to the profile reply.
        /// </summary>
        void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            ClanName.text = info.Name;
            ClanIconHelper.SetImage(ClanIcon, info.Icon);
            ShowClanLeague(info);
        }

        /// <summary>
        /// Both overloads can only show the icon, never hide it; hiding is left to
        /// SetClan(ObjectId), so a league of 0 or less keeps the icon hidden.
        /// </summary>
        private void ShowClanLeague(ClanInfo info)
        {
            if (ClanLeague != null)
            {
                if (info.League > 0)
                {
                    ClanLeague.gameObject.SetActive(true);
                    ClanLeague.Set(info.League);
                }
            }
        }

        private void ShowClanLeague(Clan clanProfile)
        {
            if (ClanLeague != null)
            {
                if (clanProfile.War != null && clanProfile.War.League > 0)
                {
                    ClanLeague.gameObject.SetActive(true);
                    ClanLeague.Set(clanProfile.War.League);
                }
            }
        }
    }
}
