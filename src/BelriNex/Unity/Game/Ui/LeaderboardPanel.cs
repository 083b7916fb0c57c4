/*
 * Shows a tabbed leaderboard: one toggle per tab switches a matching content panel, and a shared
 * loading overlay stays up until that tab's data arrives. The league tabs send requests through
 * Share.Client.League. LeagueReceived, subscribed on the first FillPanel, fills a scroll list only
 * if the reply's league still belongs to the active tab. The friends tab offers account linking
 * when no social network is linked. Otherwise it loads friends, and a coroutine waits for each
 * friend's user info, then sorts them by rating and fills the list. Facebook invite callbacks
 * refresh the friends tab and can show a one-time prompt to link the account to Facebook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Config;
using TMPro;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using Utils = Unity.Utils.Utils;
using BelriNex.Model;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Scroll;
using UnityEngine;
using UnityEngine.UI;
using Facebook = Unity.Social.FacebookAdapter;

namespace BelriNex.Unity.Game.Ui
{
    public class LeaderboardPanel : WindowContentPanel
    {
        /// <summary>
        /// None is what GetActiveTab returns when the panel is not active in the hierarchy or no
        /// toggle is on.
        /// </summary>
        private enum Tab
        {
            None,
            MyLeague,
            TopPlayers,
            TopClans,
            TopWarClans,
            Friends
        }

        // tab input
        public Toggle MyLeagueTab;
        public Toggle TopPlayersTab;
        public Toggle TopClansTab;
        public Toggle TopClanInWarsTab;
        public Toggle FriendsTab;

        // my district, top, clans panels
        public MyLeagueTabScript MyLeaguePanel;
        public GameObject TopPlayersPanel;
        public LeaderboardScrollOptimizer TopPlayersScrollOptimizer;
        public GameObject TopClansPanel;
        public LeaderboardScrollOptimizer TopClansScrollOptimizer;
        public GameObject TopClanInWarsPanel;
        public LeaderboardScrollOptimizer TopClanInWarsScrollOptimizer;

        // friends panel
        public GameObject FriendsPanel;
        public GameObject InvitePanelBonusBlock;
        public TextMeshProUGUI InvitePanelBonusGems;
        public TextMeshProUGUI InvitePanelBonusTitle;
        public GameObject InvitePanelDefaultText;
        public GameObject LinkAccount;
        public GameObject LinkAccountBonusBlock;
        public TextMeshProUGUI LinkAccountMaxReward;
        public Image LinkAccountImage;
        public GameObject FriendsList;
        public GameObject FriendsListTopPanel;
        public SocialFriendsScrollOptimizer FriendsListScrollOptimizer;
        public GameObject LoadingContentPanel;
        /// <summary>
        /// Guards the one-time LeagueReceived subscription and scroll optimizer Init, so reopening
        /// the panel never subscribes the handler twice.
        /// </summary>
        private bool _firstOpening = true;
        /// <summary>
        /// Maps the league type of an incoming reply to the tab that displays it; a LeagueType
        /// missing here makes the indexer in LeagueReceived throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<LeagueType, Tab> _league2Tab = new Dictionary<LeagueType, Tab>
        {
            {LeagueType.ClanWarTop, Tab.TopWarClans},
            {LeagueType.ClanTop, Tab.TopClans},
            {LeagueType.Regular, Tab.MyLeague},
            {LeagueType.Top, Tab.TopPlayers},
        };

        /// <summary>
        /// OnMyLeagueTabChanged calls SetActive on this, so it has to be set before the my-league
        /// tab changes state.
        /// </summary>
        [HideInInspector]
        public GameObject MainWindowBackground;

        /// <summary>
        /// Reused between fills: FillFriendsList clears it, adds the player first and then friends
        /// with a known user id, and sorts it by rating.
        /// </summary>
        private readonly List<SocialFriendWithUserId> _friendsList = new List<SocialFriendWithUserId>();
        private LeaderboardPanel() : base(PanelType.Leaderboard)
        { }

        public override bool HasTabs { get { return true; } }

        /// <summary>
        /// Every call, including the first, resets the tabs through InitTabs, so the panel always
        /// reopens on the my-league tab.
        /// </summary>
        public override void FillPanel(ObjectId id, int activeTab = -1)
        {
            if (_firstOpening)
            {
                HeaderLang = "Leaderboard.Leaderboard";
                Share.Client.League.LeagueReceived += LeagueReceived;

                TopPlayersScrollOptimizer.Init();
                TopClansScrollOptimizer.Init();
                TopClanInWarsScrollOptimizer.Init();
                MyLeaguePanel.MyLeagueScrollOptimizer.Init();
                FriendsListScrollOptimizer.Init();
                _firstOpening = false;
            }
            InitTabs();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Unity's Toggle does not raise onValueChanged when isOn is set to the value it already
        /// has, so the handler is called directly to make sure the tab's content is hidden.
        /// </summary>
        private static void DisableTab(Toggle tab, Action<bool> onTabChanged)
        {
            tab.isOn = false;
            onTabChanged(false);
        }

        /// <summary>
        /// Turns off the four other tabs first, so that the my-league handler is the only one left
        /// showing content.
        /// </summary>
        private void InitTabs()
        {
            // hide all tabs
            DisableTab(TopPlayersTab, OnTopPlayersTabChanged);
            DisableTab(TopClansTab, OnTopClansTabChanged);
            DisableTab(TopClanInWarsTab, OnTopClanInWarsTabChanged);
            DisableTab(FriendsTab, OnFriendsTabChanged);

            // MyLeagueTab may be already active. In this case force changing
            if (MyLeagueTab.isOn)
                OnMyLeagueTabChanged(true);
            else MyLeagueTab.isOn = true;
        }

        /// <summary>
        /// Ignores replies for any tab that is no longer active. For example, if a Top reply
        /// arrives after the player switched to top clans, TopPlayers != TopClans and the method
        /// returns. While the panel is inactive, GetActiveTab gives None, so every reply is
        /// dropped.
        /// </summary>
        private void LeagueReceived(LeagueType leagueType, long country, League league)
        {
            if (_league2Tab[leagueType] != GetActiveTab()) return;
            GameObject panel;
            switch (leagueType)
            {
                case LeagueType.Regular:
                    panel = MyLeaguePanel.gameObject;
                    MyLeaguePanel.ShowMyLeague(league);
                    break;
                case LeagueType.Top:
                    panel = TopPlayersPanel;
                    TopPlayersScrollOptimizer.SetItems(league.ToList(), leagueType);
                    break;
                case LeagueType.ClanTop:
                    panel = TopClansPanel;
                    TopClansScrollOptimizer.SetItems(league.ToList(), leagueType);
                    break;
                case LeagueType.ClanWarTop:
                    panel = TopClanInWarsPanel;
                    TopClanInWarsScrollOptimizer.SetItems(league.ToList(), leagueType);
                    break;
                default:
                    panel = MyLeaguePanel.gameObject;
                    break;
            }
            // The content panel is shown only after its list is filled, and then the loading
            // overlay is hidden.
            panel.SetActive(true);
            LoadingContentPanel.SetActive(false);
        }

        /// <summary>
        /// Ignores the context and only reactivates, so the toggles keep whatever tab was last on.
        /// </summary>
        public override void RestoreFromContext(WindowContext windowContext)
        { gameObject.SetActive(true); }
        /// <summary>
        /// There is no state to save, which matches RestoreFromContext ignoring its argument.
        /// </summary>
        public override WindowContext GetContext() { return default(WindowContext); }
        /// <summary>
        /// When the tab turns on, the overlay is shown before MyLeaguePanel.Set. If Set leaves the
        /// inner league panel inactive, no league reply is pending, so the overlay is hidden at
        /// once; otherwise LeagueReceived hides it when the Regular league arrives.
        /// </summary>
        public void OnMyLeagueTabChanged(bool value)
        {
            Utils.ChangeTabView(MyLeagueTab, value);
            if (value)
            {
                LoadingContentPanel.SetActive(true);
                MyLeaguePanel.Set();
                if (!MyLeaguePanel.MyLeaguePanel.activeSelf) LoadingContentPanel.SetActive(false);
            }
            else
                MyLeaguePanel.gameObject.SetActive(false);
            // The window background shows only while this tab is on and the league-changed panel
            // is visible.
            MainWindowBackground.SetActive(value && MyLeaguePanel.LeagueChangedPanel.activeSelf);
        }

        /// <summary>
        /// Shared by the three top tabs. Turning a tab on shows the overlay and sends the request,
        /// and the content panel stays hidden until LeagueReceived activates it. Turning a tab off
        /// hides its panel.
        /// </summary>
        private void OnTopTabChanged(Toggle tab, Action requestTop, GameObject topPanel, bool value)
        {
            Utils.ChangeTabView(tab, value);
            if (value)
            {
                LoadingContentPanel.SetActive(true);
                if (requestTop != null) requestTop();
            }
            else
                topPanel.SetActive(false);
        }

        public void OnTopPlayersTabChanged(bool value)
        {
            OnTopTabChanged(TopPlayersTab, () => Share.Client.League.RequestTop(), TopPlayersPanel, value);
        }

        public void OnTopClansTabChanged(bool value)
        {
            OnTopTabChanged(TopClansTab, () => Share.Client.League.RequestClanTop(), TopClansPanel, value);
        }

        public void OnTopClanInWarsTabChanged(bool value)
        {
            OnTopTabChanged(TopClanInWarsTab, () => Share.Client.League.RequestClanWarTop(), TopClanInWarsPanel, value);
        }

        /// <summary>
        /// The else branch runs both when the tab turns off and when it turns on with a linked
        /// account; in both cases it hides the link offer.
        /// </summary>
        public void OnFriendsTabChanged(bool value)
        {
            Utils.ChangeTabView(FriendsTab, value);
            var isSocialLinked = SocialFriendUtils.IsSocialLinked();
            if (value && !isSocialLinked)
            {
                EnableLinkAccount(true);
                FriendsPanel.SetActive(true);
                FriendsList.SetActive(false);
                LoadingContentPanel.SetActive(false);
            }
            else
            {
                EnableLinkAccount(false);
                FriendsPanel.SetActive(false);
                FriendsList.SetActive(true);
            }
            // By C# precedence this reads as (Socnet non-null and CanInviteFriend) or
            // Facebook.Enabled.
            FriendsListTopPanel.SetActive(Share.Socnet != null && Share.Socnet.CanInviteFriend || Facebook.Enabled);
            if (FriendsListTopPanel.activeSelf) UpdateTopPanelInviteState();
            // LoadMyFriends calls OnFriendsLoaded later. If friends are already known, the list is
            // also filled right away, so it can be filled twice.
            if (value && isSocialLinked)
            {
                LoadingContentPanel.SetActive(true);
                SocialFriendUtils.LoadMyFriends(OnFriendsLoaded);
                if (SocialFriendUtils.HaveFriends) UpdateFriendsList();
            }
            else
            {
                // Empties the friends list when the tab is off or no account is linked.
                FriendsListScrollOptimizer.SetItems(null);
            }
        }

        private void EnableLinkAccount(bool value)
        {
            LinkAccount.SetActive(value);
            if (value)
            {
                Share.ImageManager.LoadNpcSprite("flyagers", LinkAccountImage);
                UpdateLinkAccountMaxBonus();
            }
        }

        /// <summary>
        /// Shows the gems of the last entry in the FacebookFriends achievement level array as the
        /// maximum reward.
        /// </summary>
        private void UpdateLinkAccountMaxBonus()
        {
            if (Facebook.Enabled)
            {
                var last = Share.ConfigCity.Achievement.Achievements[(int) AchievementId.FacebookFriends].Last();
                LinkAccountMaxReward.text = last.Gems.ToStringWithSpaces();
                LinkAccountBonusBlock.SetActive(true);
            }
            else
                LinkAccountBonusBlock.SetActive(false);
        }

        /// <summary>
        /// Shows the reward of the player's next FacebookFriends level. With 4 configured levels
        /// and Level 2, nextLevel 3 is shown. At Level 3, nextLevel 4 &gt;= 4, so fb turns false
        /// and the default text appears instead.
        /// </summary>
        private void UpdateTopPanelInviteState()
        {
            var fb = Facebook.Enabled;
            if (fb)
            {
                var facebookFriendAchievementState = Share.User.Achievements[AchievementId.FacebookFriends];
                // already got all
                var nextLevel = facebookFriendAchievementState.Level + 1;
                var achievements = Share.ConfigCity.Achievement.Achievements[(int)AchievementId.FacebookFriends];
                if (nextLevel >= achievements.Length)
                    fb = false;
                else
                {
                    var achievementLevel = achievements[nextLevel];
                    InvitePanelBonusTitle.text = SocnetUtils.GetAchievementDescription(AchievementId.FacebookFriends, nextLevel);
                    InvitePanelBonusGems.text = achievementLevel.Gems.ToStringWithSpaces();
                }
            }
            InvitePanelBonusBlock.SetActive(fb);
            InvitePanelDefaultText.SetActive(!fb);
        }

        public void OnLinkAccountButtonClick()
        {
            Debug.Log("OnLinkAccount");
            SocnetUtils.OpenFacebookInviteFriend(OnFacebookInviteFriends);
        }
        /// <summary>
        /// Uses the native social network's invite when one exists, leaving fullscreen first;
        /// otherwise it falls back to the Facebook invite flow.
        /// </summary>
        public void OnInviteFriendsButtonClick()
        {
            Debug.Log("OnInviteFriends");
            if (Share.Socnet != null)
            {
                if (FullscreenManager.Fullscreen)
                    FullscreenManager.Fullscreen = false;
                Share.Socnet.DoInviteFriend();
            }
            else
                SocnetUtils.OpenFacebookInviteFriend(OnFacebookInviteFriends);
        }
        /// <summary>
        /// The invite may have changed the friends list or Facebook state, so the tab is reloaded
        /// before offering to link.
        /// </summary>
        private void OnFacebookInviteFriends()
        {
            // refresh my friends
            if (gameObject.activeSelf)
                OnFriendsTabChanged(true); // invite friends can ask facebook notification too
            AscLink2Facebook();
        }

        /// <summary>
        /// The flag is set as soon as the dialog is shown, whatever the player picks, so the dialog
        /// appears at most once while the static flag stays set; Cancel has no handler.
        /// </summary>
        private void AscLink2Facebook()
        {
            if (CanLink2Facebook)
            {
                MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("PleaseLink.LinkButton"),
                                                       LangUtils.Lang("PleaseLink.Text") + "\n" + LangUtils.Lang("PleaseLink.Text2"),
                                                       LangUtils.Lang("PleaseLink.LinkButton"), DoLink2Facebook,
                                                       LangUtils.Lang("Cancel"), null);
                _linked2FacebookShowed = true;
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances and kept across panel openings.
        /// </summary>
        private static bool _linked2FacebookShowed;
        private static bool CanLink2Facebook
        {
            // Linking is offered only if the dialog has not been shown, the account is not linked
            // yet, and Facebook is authenticated with a non-empty server auth code.
            get { return !_linked2FacebookShowed && !PlatformLoginUtils.Linked2Facebook && Facebook.Authenticated && !string.IsNullOrEmpty(Facebook.ServerAuthCode); }
        }

        /// <summary>
        /// Checks the conditions again because they may have changed while the dialog was open.
        /// </summary>
        private void DoLink2Facebook()
        {
            if (CanLink2Facebook)
                PlatformLoginUtils.FacebookLogin();
        }

        private void OnFriendsLoaded()
        { UpdateFriendsList(); }

        /// <summary>
        /// The friends callback can arrive after the tab was switched or the panel closed;
        /// StartCoroutine needs an active GameObject, hence the early return.
        /// </summary>
        private void UpdateFriendsList()
        {
            if (!FriendsTab.isOn || !gameObject.activeInHierarchy) return;
            if (!SocialFriendUtils.HaveFriends)
            {
                FriendsPanel.SetActive(true);
                FriendsList.SetActive(false);
                EnableLinkAccount(true);
                LoadingContentPanel.SetActive(false);
            }
            else
            {
                EnableLinkAccount(false);
                FriendsList.SetActive(true);
                StartCoroutine(FillFriendsList(SocialFriendUtils.MyFriendsInApp));
            }
        }

        /// <summary>
        /// Frees loaded sprites and resets scroll positions so the next opening starts at the top.
        /// </summary>
        public void OnExit()
        {
            Share.ImageManager.UnloadSpritesFromImages(LinkAccountImage);
            MyLeaguePanel.UnloadImages();

            TopPlayersScrollOptimizer.ResetScrollPos();
            TopClansScrollOptimizer.ResetScrollPos();
            FriendsListScrollOptimizer.ResetScrollPos();
            MyLeaguePanel.MyLeagueScrollOptimizer.ResetScrollPos();
        }

        /// <summary>
        /// After building the list, it polls once per frame until every entry has valid user info,
        /// copying each rating as it arrives. It stops if the friends tab turns off, and in that
        /// case the list is neither sorted nor shown.
        /// </summary>
        private IEnumerator FillFriendsList(SocialFriend[] friends)
        {
            _friendsList.Clear();

            // add me
			SocialFriend myInfo = null;
			if (Share.Socnet != null)
			{
				myInfo = Share.Socnet.MyInfo;
			}
			else if (Facebook.Enabled)
			{
				if (Facebook.MyInfo != null)
					myInfo = SocialFriendUtils.FacebookShortInfoToSocialFriend(Facebook.MyInfo.Value);
			}
            // The player is included only with a non-empty social id and is tied to their own user
            // id.
            if (myInfo != null && !string.IsNullOrEmpty(myInfo.SocialId))
                _friendsList.Add(new SocialFriendWithUserId { SocialFriend = myInfo, UserId = Share.User.Id });
            // add friends
            for (var i = 0; i < friends.Length; i++)
            {
                var friend = friends[i];
                var myFriend = SocialFriendUtils.GetIdMyFriend(friend.SocialId);
                // Friends whose social id maps to no game user (ObjectId.Bad) are skipped.
                if (myFriend != ObjectId.Bad)
                    _friendsList.Add(new SocialFriendWithUserId { SocialFriend = friend, UserId = myFriend });
            }

            // wait for info loaded.Until switching off or loaded
            var wait = true;
            while (wait && FriendsTab.isOn)
            {
                wait = false;
                foreach (var friend in _friendsList)
                {
                    var userInfo = Share.Client.Info.User.Get(friend.UserId);
                    if (userInfo.Valid())
                        friend.Rating = userInfo.Rating;
                    else
                        wait = true;
                }
                if (wait)
                    yield return null;
            }

            if (FriendsTab.isOn)
            {
                _friendsList.Sort(CompareRating);
                FriendsListScrollOptimizer.SetItems(_friendsList);
                LoadingContentPanel.SetActive(false);
                FriendsPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Sorts by rating, highest first: for x = 100 and y = 250 the result is 150, which is
        /// positive, so y sorts before x.
        /// </summary>
        private int CompareRating(SocialFriendWithUserId x, SocialFriendWithUserId y)
        {
            return y.Rating - x.Rating;
        }

        /// <summary>
        /// Checks the toggles in a fixed order, so if several are on, the earliest in this order
        /// wins.
        /// </summary>
        private Tab GetActiveTab()
        {
            if (!gameObject.activeInHierarchy)
                return Tab.None;
            if (MyLeagueTab.isOn)
                return Tab.MyLeague;
            if (TopPlayersTab.isOn)
                return Tab.TopPlayers;
            if (TopClansTab.isOn)
                return Tab.TopClans;
            if (TopClanInWarsTab.isOn)
                return Tab.TopWarClans;
            if (FriendsTab.isOn)
                return Tab.Friends;
            return Tab.None;
        }
    }
}
