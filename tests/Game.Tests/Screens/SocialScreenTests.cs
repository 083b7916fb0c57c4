/*
 * Tests the social screens, clan search and panel, chats, profiles, leaderboards, journal, link,
 * clan wars, reserve and donations, by driving their layers in a home world while other clients
 * made by world.Another act on the same server. Actions go through the layers' click handlers, and
 * RunUntil waits for conditions that hold only once server replies, which can come on several
 * connections, have been applied. Shared helpers build the state several tests need: ClanWithMate
 * forms an open clan with a second member, AtWar starts a clan war from the home's war block,
 * BunkerBuilt raises the clan bunker to its first level, FoundClan searches for a clan and opens
 * it, and MemberRow and Rows read rows from a scroll optimizer's content.
 */
using System.Linq;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Scroll;
using Common.Net;
using Game.Tests.Services;
using Model.Types;
using GameServer;
using TMPro;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Screens
{
    public class SocialScreenTests
    {
        [Fact]
        public void TheClanSearchFindsAClanByItsWordsAndSaysSoWhenNoneMatches()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = world.Another();
                // The callback is empty; the wait below reads success from the other client's clan
                // becoming valid.
                other.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => other.User.Clan.Valid);
                // A player without a clan is shown the clan search.
                Object.FindObjectOfType<HomeSceneLayer>().OnClanOverview();
                var search = Object.FindObjectOfType<ClanSearchScript>();
                // Types the words, presses search, then sends the same search from the world's own
                // client and waits for that answer.
                void Search(string words)
                {
                    search.SearchString.text = words;
                    search.OnSearchButtonClick();
                    // Answers come in order: once a later search is answered, this one has been.
                    var answered = false;
                    world.Client.Info.FindClans(words, null, _ => answered = true);
                    world.RunUntil(() => answered);
                }

                // Spaces around the words and a lower-case fox still find the clan named Red Fox.
                Search(" fox ");
                Assert.False(search.NoteText.gameObject.activeSelf);
                var row = search.ScrollOptimizer.ScrollRect.content.GetComponentInChildren<LeaderboardItem>();
                // The row's Content.Id is the id of the other player's clan.
                Assert.Equal(other.User.Clan, row.Content.Id);

                Search("owl");
                // No clan matches owl, so the note shows in place of rows.
                Assert.True(search.NoteText.gameObject.activeSelf);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AnotherPlayersGlobalMessagesShowAsRowsWhoseLabelOpensHisProfileAndAMuteClosesTheGlobalChat()
        {
            using (var world = ScreenWorld.Home())
            {
                var chat = Share.PrimaryScenes.Chat;
                var list = chat.GlobalMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
                var other = world.Another();
                // The wait on MaxMessageLen shows that the other client's entry to the chat has
                // been answered.
                other.Chat.Enter(0, 0);
                world.RunUntil(() => other.Chat.MaxMessageLen > 0);

                var texts = new[] { "anyone here", "hello all", "so quiet" };
                foreach (var text in texts)
                    other.Chat.Message(text);
                // Waits for one ChatMessage row per text sent.
                world.RunUntil(() => list.GetComponentsInChildren<ChatMessage>().Length == texts.Length);
                // Measured a frame later, each row keeps the height of its text and stays in sight.
                world.Frames(2);
                // texts is already in alphabetical order, so sorting the rows' texts compares
                // which texts came without relying on row order.
                Assert.Equal(texts, list.GetComponentsInChildren<ChatMessage>().Select(r => r.MessageText.text).OrderBy(t => t));

                // The row's user label opens the label menu, and its info button opens the
                // sender's profile.
                list.GetComponentInChildren<ChatMessage>().GetComponentInChildren<UserLabelScript>().OnUserLabelClick();
                Object.FindObjectOfType<UserLabelMenuLayer>().OnInfoButtonClick();
                // The profile's achievements filling in is the sign it has loaded; the ?. covers
                // frames before the panel exists.
                world.RunUntil(() => Object.FindObjectOfType<UserInfoPanel>()?.AchievementsContent.childCount > 0);
                Assert.Equal(other.User.Id, Object.FindObjectOfType<UserInfoPanel>().User.GetUserId());
                Assert.Empty(world.Exceptions);

                // The other player mutes this one for an hour; this client learns of it through
                // the chat's Muted flag, which hides the global messages.
                other.Chat.Mute(Share.User.Id, System.DateTime.UtcNow.AddHours(1));
                world.RunUntil(() => chat.Muted);
                Assert.False(chat.GlobalMessagesContent.gameObject.activeSelf);

                // The muted player's message reaches nobody: the other's next one comes alone.
                world.Client.Chat.Message("still here");
                // FindClans serves as a round trip: once its answer is in, the message sent before
                // it has been handled.
                var answered = false;
                world.Client.Info.FindClans("any", null, _ => answered = true);
                world.RunUntil(() => answered);
                other.Chat.Message("bye");
                world.RunUntil(() => other.Chat.Messages.Any(m => m.Header.Text == "bye"));
                // The other player received bye but never still here.
                Assert.DoesNotContain(other.Chat.Messages, m => m.Header.Text == "still here");
            }
        }

        [Fact]
        public void TheClanPanelShowsTheClansProfileAndItsButtonLeavesTheClanToTheMate()
        {
            using (var world = ScreenWorld.Home())
            {
                var mate = ClanWithMate(world);

                Object.FindObjectOfType<HomeSceneLayer>().OnClanOverview();
                var panel = Object.FindObjectOfType<InfoAndRatingsLayer>().ClanInfoPanel;
                // Waits until the affiliation button shows, by when the clan's profile is filled
                // in.
                world.RunUntil(() => panel.ClanAffiliationButton.activeSelf);
                Assert.Equal("Red Fox", panel.ClanName.text);
                // Two members, the leader and the mate, of 50 places.
                Assert.Equal("2/50", panel.Members.text);

                // The message box is created before the button is pressed and confirmed with
                // OnAction after, as the player's yes.
                var dialog = MessageBoxLayer.Instantiate();
                panel.OnClanAffiliationButton();
                dialog.OnAction();
                world.RunUntil(() => Share.User.Clan.Empty);

                Assert.True(Share.User.Clan.Empty);
                // With the leader gone, the mate who stays becomes leader.
                world.RunUntil(() => mate.User.ClanRank == ClanRank.Leader);
                Assert.Equal(ClanRank.Leader, mate.User.ClanRank);
            }
        }

        [Fact]
        public void TheHomesOwnLabelOpensTheProfileThatListsTheSpellsOfThePlayersSpellFactory()
        {
            using (var world = ScreenWorld.Home())
            {
                // The spell factory is what gives the profile a spells list.
                world.Built<ProducerBuilding>(PlainConfig.SpellFactory);

                // The home's own label goes straight to the profile, without the label menu used
                // for other players.
                Share.PrimaryScenes.HomeScene.Layer.User.OnUserLabelClick();
                var panel = Object.FindObjectOfType<UserInfoPanel>();

                Assert.Equal(Share.User.Id, panel.User.GetUserId());
                Assert.True(panel.SpellsLabel.activeSelf);
                // The first spell panel in the list describes Explosion.
                Assert.Equal(PlainConfig.Explosion, panel.SpellsContent.GetComponentInChildren<WeaponPanelScript>().DescriptionId);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AMemberRowsMenuPromotesAClanMateAndThenDismissesHim()
        {
            using (var world = ScreenWorld.Home())
            {
                var mate = ClanWithMate(world);
                Object.FindObjectOfType<HomeSceneLayer>().OnClanOverview();
                var panel = Object.FindObjectOfType<InfoAndRatingsLayer>().ClanInfoPanel;
                // Waits for the mate's row to exist and to carry clan info, since rows fill in
                // after the member list arrives.
                world.RunUntil(() => MemberRow(panel, mate.User.Id)?.User.ClanInfo != null);

                MemberRow(panel, mate.User.Id).User.OnUserLabelClick();
                var menu = Object.FindObjectOfType<UserLabelMenuLayer>();
                // The leader's menu for a mate offers both promote and kick-out.
                Assert.True(menu.Promote.activeSelf && menu.KickOut.activeSelf);
                menu.OnPromoteButtonClick();
                // The warning names his new rank.
                bool Warned() => Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text.EndsWith(" is now Elder."));
                // Waits for both the rank on the mate's client and the warning on this one, which
                // come from different replies.
                world.RunUntil(() => mate.User.ClanRank == ClanRank.Elder && Warned());
                Assert.Equal(ClanRank.Elder, mate.User.ClanRank);
                Assert.True(Warned());

                // The list shows him again with his new rank.
                world.RunUntil(() => MemberRow(panel, mate.User.Id)?.Content.Member.Rank == ClanRank.Elder);
                MemberRow(panel, mate.User.Id).User.OnUserLabelClick();
                // Created before the remove button is pressed and confirmed after it.
                var dialog = MessageBoxLayer.Instantiate();
                menu.OnRemoveMemberButtonClick();
                dialog.OnAction();
                world.RunUntil(() => mate.User.Clan.Empty);
                Assert.True(mate.User.Clan.Empty);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AClanRowFoundByTheSearchOpensTheClanThatItsButtonJoins()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = world.Another();
                other.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
                world.RunUntil(() => other.User.Clan.Valid);
                // Joining a clan asks for the bunker, so it is built before the join button is
                // pressed.
                BunkerBuilt(world);

                Object.FindObjectOfType<HomeSceneLayer>().OnClanOverview();
                // Searches fox and opens the panel of the clan with the other player's clan id.
                var panel = FoundClan(world, "fox", other.User.Clan);
                world.RunUntil(() => panel.ClanAffiliationButton.activeSelf);
                Assert.Equal("Red Fox", panel.ClanName.text);
                panel.OnClanAffiliationButton();
                world.RunUntil(() => Share.User.Clan.Valid);

                // This player now belongs to that same clan.
                Assert.Equal(other.User.Clan, Share.User.Clan);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AClansMemberRowShowsThatClanThoughItsPlayerWasLastSeenInAnother()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = world.Another();
                other.Clan.Create(new ClanOptions { Name = "Blue Owl", Icon = 3, Open = true }, r => { });
                world.RunUntil(() => other.User.Clan.Valid);
                Object.FindObjectOfType<HomeSceneLayer>().OnClanOverview();
                var panel = FoundClan(world, "owl", other.User.Clan);
                // What the client holds of him says Blue Owl.
                world.RunUntil(() => MemberRow(panel, other.User.Id) != null && world.Client.Info.User.Get(other.User.Id, false).Clan.Valid);

                // The other player leaves Blue Owl and founds Red Fox, so what this client holds
                // of him names the old clan.
                other.Clan.Leave(r => { });
                world.RunUntil(() => other.User.Clan.Empty);
                other.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
                world.RunUntil(() => other.User.Clan.Valid);
                // Back from the clan panel to the search, then the new clan is found and opened.
                Object.FindObjectOfType<InfoAndRatingsLayer>().Header.OnBack();
                FoundClan(world, "fox", other.User.Clan);
                // Waits until the row has clan info and valid user info, so the clan name in it
                // has settled.
                world.RunUntil(() => MemberRow(panel, other.User.Id)?.User.ClanInfo != null && MemberRow(panel, other.User.Id).User.UserInfo.Valid());

                // The row names Red Fox, the clan it is listed in, not Blue Owl.
                Assert.Equal("Red Fox", MemberRow(panel, other.User.Id).User.Clanname.text);
            }
        }

        // The clan's row in what the shown search finds for the words, tapped: the clan's panel.
        private static ClanInfoPanel FoundClan(ScreenWorld world, string words, Common.Nexus.ObjectId clan)
        {
            var search = Object.FindObjectOfType<ClanSearchScript>();
            search.SearchString.text = words;
            search.OnSearchButtonClick();
            // Row searches afresh on each call, so the wait sees rows added once the search is
            // answered.
            LeaderboardItem Row() => search.ScrollOptimizer.ScrollRect.content.GetComponentsInChildren<LeaderboardItem>().FirstOrDefault(r => r.Content.Id == clan);
            world.RunUntil(() => Row() != null);
            // Tapping goes through the row's Button onClick, which opens the clan in the
            // InfoAndRatingsLayer.
            Row().GetComponent<Button>().onClick.Invoke();
            return Object.FindObjectOfType<InfoAndRatingsLayer>().ClanInfoPanel;
        }

        /// <summary>
        /// Null while the user's row is not in the member list, so callers use ?. while waiting;
        /// like Rows, it sees only rows on active objects.
        /// </summary>
        private static LeaderboardItem MemberRow(ClanInfoPanel panel, Common.Nexus.ObjectId user) =>
            panel.ScrollOptimizer.ScrollRect.content.GetComponentsInChildren<LeaderboardItem>().FirstOrDefault(r => r.Content.Id == user);

        // The clan bunker built to its first level, as joining a clan and the war reserve ask.
        internal static void BunkerBuilt(ScreenWorld world)
        {
            var bunker = Share.City.Buildings.ClanBunker();
            // 5000 gold first, so the upgrade can be paid.
            world.Client.Debug.AddResource(ResourceId.Gold, 5000);
            Share.CityService.Upgrade(Share.City.Buildings.IndexOf(bunker));
            // ImmediateBuild finishes the upgrade at once, using the bunker's index in its
            // worker's owner.
            Share.CityService.ImmediateBuild(bunker.Worker().Owner.FindIndex(bunker));
        }

        [Fact]
        public void AClanMatesPaidGemPackLeavesAGiftWhoseButtonPaysItsGemsOnce()
        {
            using (var world = ScreenWorld.Home())
            {
                var mate = ClanWithMate(world);
                // In the clan for three hours, as a gift asks.
                typeof(User).GetProperty(nameof(User.ClanJoinTime)).SetValue(Share.User, Share.User.Now - System.TimeSpan.FromHours(3));
                // Read after the clan is formed, so only the gift's gems change it.
                var gems = (int)Share.City.Resources.Value.Gems;
                // The store's receipt of a pack the store has been paid for, as the billing hands it on.
                Billing.Paid = true;
                try
                {
                    // The mate reports an Android purchase of gems_100; the gift reaches this
                    // client as a GiftsMessageBody in its clan chat.
                    mate.Purchase(UserCredentialsType.Android, "gems_100");
                    world.RunUntil(() => world.Client.Clan.Chat.Any(m => m.Body is GiftsMessageBody));
                }
                finally
                {
                    Billing.Paid = false;
                }

                // Single requires exactly one row with its gifts block on.
                var row = Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentsInChildren<ChatMessage>().Single(r => r.GiftsBlock.activeSelf);
                row.OnButtonClick();
                world.RunUntil(() => Share.City.Resources.Value.Gems > gems);
                // The second click comes after the gems arrived and must add nothing.
                row.OnButtonClick();

                // The gain is ClanGifts from the config, taken once.
                Assert.Equal(gems + Share.ConfigCity.Misc.ClanGifts, (int)Share.City.Resources.Value.Gems);
                Assert.False(row.GiftButton.interactable);
                // The mate's own payment is recorded once.
                Assert.Equal(1, mate.User.Payments.Count);
                Assert.Empty(world.Exceptions);
            }
        }

        // The world's player leads an open clan, and another player has joined it.
        internal static BelriNex.Client.Net.Client ClanWithMate(ScreenWorld world)
        {
            // The callback is empty; the wait reads success from the user's clan.
            world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
            world.RunUntil(() => Share.User.Clan.Valid);
            var mate = world.Another();
            // The mate joins only after the clan exists, hence the wait in between.
            mate.Clan.Join(Share.User.Clan, 0, r => { });
            world.RunUntil(() => mate.User.Clan.Valid);
            return mate;
        }

        // The player's clan and another's, at war from the home's clan war button on.
        internal static BelriNex.Client.Net.Client AtWar(ScreenWorld world)
        {
            // Not waited for here; the wait below covers both clans.
            world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
            var other = world.Another();
            other.Clan.Create(new ClanOptions { Name = "Grey Owl", Icon = 3, War = true }, r => { });
            world.RunUntil(() => Share.User.Clan.Valid && other.User.Clan.Valid);

            var dialog = MessageBoxLayer.Instantiate();
            // The war block's button asks for confirmation in the message box created just before.
            Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
            dialog.OnAction();
            // The war has started once the ClanWars scene holds MyClanWar.
            world.RunUntil(() => Share.PrimaryScenes.ClanWars.MyClanWar != null);
            return other;
        }

        [Fact]
        public void JoiningWarsStartsAWarWithAnotherClanAndTheWarScreenShowsIt()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = AtWar(world);
                var scene = Share.PrimaryScenes.ClanWars;

                // The war lists this player's clan first and the other clan second.
                Assert.Equal(new[] { Share.User.Clan, other.User.Clan }, scene.MyClanWar.Info.Participants.Select(p => p.Id));
                Assert.True(other.Clan.WarNow);
                // The other client sees the same war, by id.
                Assert.Equal(scene.MyClanWar.Id, other.Clan.War.Id);
            }
        }

        [Fact]
        public void AnAttackFromTheWarScreenFightsTheEnemyItNamesForItsWarPoints()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = AtWar(world);
                // The player gets melee clan units through the debug service, to attack with.
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 3);
                var battle = Share.PrimaryScenes.BattleScene;

                // Attack names the defender by user id; the battle scene's Battle is set once the
                // server answers.
                Share.PrimaryScenes.ClanWars.Attack(other.User.Id);
                world.RunUntil(() => battle.Battle != null);

                Assert.Equal(other.User.Id, battle.Battle.Defender.Id);
                // The battle is marked as a war battle.
                Assert.True(battle.Battle.War);
            }
        }

        [Fact]
        public void TheLinkScreenShowsACodeWithWhichAnotherDeviceSwitchesToThisAccount()
        {
            using (var world = ScreenWorld.Home())
            {
                // A second client plays the other device.
                var device = world.Another();
                Object.FindObjectOfType<HomeSceneLayer>().OnSettings();
                Object.FindObjectOfType<SettingsLayer>().OnLink();
                var link = Object.FindObjectOfType<LinkLayer>();

                link.OnLinkAsOld();
                // The code text reads six dots until the server's code arrives.
                world.RunUntil(() => link.OldCodeText.text != "......");
                // Spaces are removed and the code lowered before it is checked and applied.
                var code = link.OldCodeText.text.Replace(" ", string.Empty).ToLowerInvariant();
                Assert.True(Client.Net.AuthService.CheckCode(code));

                device.Auth.ApplyLink(code);
                // Both the device's auth user and its loaded user must switch to this account.
                world.RunUntil(() => device.Auth.User == Share.User.Id && device.User.Id == Share.User.Id);
                Assert.Equal(Share.User.Id, device.User.Id);

                // This device's own next call is still answered here.
                link.OnLinkAsOld();
                // Waits on the code text again; the assert after shows a code came back.
                world.RunUntil(() => link.OldCodeText.text != "......");
                Assert.NotEqual("......", link.OldCodeText.text);
            }
        }

        [Fact]
        public void EachLeaderboardTabListsTheRowsOfItsOwnLeague()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.Another();
                // 1500 puts this player in league 1, as the wait below checks.
                world.Client.Debug.SetRating(1500);
                world.RunUntil(() => Share.User.Clan.Valid && Share.User.League == 1);
                var panel = Share.PrimaryScenes.InfoAndRatings.Layer.LeaderboardPanel;
                Object.FindObjectOfType<HomeSceneLayer>().OnRatings();
                // Tap sends a pointer click to the toggle as a touch would, rather than setting
                // isOn.
                void Tap(Toggle tab) => tab.OnPointerClick(new PointerEventData(EventSystem.current));

                // One tap switches tabs: the tab tapped before goes off, and the list comes.
                Tap(panel.TopPlayersTab);
                world.RunUntil(() => panel.TopPlayersPanel.activeSelf);
                Assert.False(panel.MyLeagueTab.isOn);
                // Two rows: this player and the one made by Another.
                Assert.Equal(2, Rows(panel.TopPlayersScrollOptimizer).Length);
                // Only this player's row has its own background on.
                Assert.True(Rows(panel.TopPlayersScrollOptimizer).Single(r => r.Content.Id == Share.User.Id).OwnBackground.activeSelf);

                Tap(panel.TopClansTab);
                world.RunUntil(() => panel.TopClansPanel.activeSelf);
                Assert.False(panel.TopPlayersPanel.activeSelf || panel.LoadingContentPanel.activeSelf);
                // The only clan listed is this player's; the other player has none.
                Assert.Equal(Share.User.Clan, Rows(panel.TopClansScrollOptimizer).Single().Content.Id);

                // My league's table, where the other player, still in no league, isn't.
                Tap(panel.MyLeagueTab);
                world.RunUntil(() => Rows(panel.MyLeaguePanel.MyLeagueScrollOptimizer).Any());
                Assert.Equal(Share.User.Id, Rows(panel.MyLeaguePanel.MyLeagueScrollOptimizer).Single().Content.Id);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void MyLeagueTabShowsAPlayerInNoLeagueTheTiersRatings()
        {
            using (var world = ScreenWorld.Home())
            {
                Object.FindObjectOfType<HomeSceneLayer>().OnRatings();
                var panel = Object.FindObjectOfType<InfoAndRatingsLayer>().LeaderboardPanel;

                // Called directly with true, without a tap or any wait.
                panel.OnMyLeagueTabChanged(true);

                // Every third league starts a tier; the top one has no ceiling to speak of.
                Assert.Equal("4000+", panel.MyLeaguePanel.SilverLeagueRating.text);
                Assert.Equal("100000+", panel.MyLeaguePanel.ElectricLeagueRating.text);
            }
        }

        [Fact]
        public void APlayerSeesTheLeaguesLevelsInLeagueZeroAndInLeagueOneOrTwoTheLeaguesTableWithTheirOwnRowAndTheLeaguesPassed()
        {
            using (var world = ScreenWorld.Home())
            {
                var panel = Share.PrimaryScenes.InfoAndRatings.Layer.LeaderboardPanel;
                // activeInHierarchy, so a part counts as shown only when its parents are active
                // too.
                bool Shown(Component part) => part.gameObject.activeInHierarchy;
                // In no league yet, the leagues' levels show.
                Object.FindObjectOfType<HomeSceneLayer>().OnRatings();
                world.RunUntil(() => Shown(panel.MyLeaguePanel.MainText));
                Assert.True(Shown(panel.MyLeaguePanel.ElectricLeagueRating));
                foreach (var league in new[] { 1, 2 })
                {
                    // Each round closes the ratings screen and waits for the home, so reopening
                    // shows the league just reached.
                    Share.PrimaryScenes.InfoAndRatings.Layer.Header.OnClose();
                    world.RunUntil(() => Share.UiEngine.Scenes.TopScene is HomeScene);
                    // league × 1000 + 500: 1500 for league 1, then 2500 for league 2.
                    world.Client.Debug.SetRating(league * 1000 + 500);
                    world.RunUntil(() => Share.User.League == league);
                    Object.FindObjectOfType<HomeSceneLayer>().OnRatings();
                    // The league just reached shows first; its button opens the league's table.
                    Assert.True(Shown(panel.MyLeaguePanel.LeagueName));
                    // OnLeagueChangedOk opens the league's table; the wait is for the loading
                    // panel to go.
                    panel.MyLeaguePanel.OnLeagueChangedOk();
                    world.RunUntil(() => !panel.LoadingContentPanel.activeSelf);
                    // The table holds only this player's row.
                    var row = Rows(panel.MyLeaguePanel.MyLeagueScrollOptimizer).Single();
                    Assert.Equal(Share.User.Id, row.Content.Id);
                    Assert.True(Shown(row) && Shown(panel.MyLeaguePanel.MyLeagueName));
                }
                // In league 2, league 1 is listed as passed.
                var passed = panel.MyLeaguePanel.LeaguesPassedContent.GetChild(0).GetComponentInChildren<LeagueIcon>();
                // The first entry of the passed leagues is league 1.
                Assert.Equal(1, passed.League);
                Assert.True(Shown(passed));
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// Only rows on active objects, since GetComponentsInChildren skips inactive ones by
        /// default.
        /// </summary>
        private static LeaderboardItem[] Rows(LeaderboardScrollOptimizer list) => list.ScrollRect.content.GetComponentsInChildren<LeaderboardItem>();

        [Fact]
        public void AVisitShowsTheOtherPlayersCity()
        {
            using (var world = ScreenWorld.Home())
            {
                // BattleServiceTests.Raid gives a defender to visit; the battle is closed first.
                var other = BattleServiceTests.Raid(world).Defender.Id;
                world.Client.Battle.Close(null);

                var scene = Share.PrimaryScenes.ShowSeeUser(other, true);
                // The profile comes from the server; the city loaded with it must then have an HQ.
                world.RunUntil(() => scene.UserProfile != null);

                Assert.Equal(other, scene.UserProfile.Id);
                Assert.NotNull(BuildingsUtils.Hq(scene.UserCity.Buildings));
            }
        }

        [Fact]
        public void TheJournalsMailTabShowsClanMailAndMarksItRead()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                // Clan mail lands in the client's generic mail.
                world.Client.Clan.Mail("muster at dawn", r => { });
                world.RunUntil(() => world.Client.Mail.Generic.Any());

                Object.FindObjectOfType<HomeSceneLayer>().OnJournal();
                var journal = Object.FindObjectOfType<JournalLayer>();
                // It opens on the defence tab: the mail stays unread until its own tab is shown.
                Assert.Equal(1, world.Client.Mail.Generic.Unread);
                // The toggle is set on and OnMail called directly.
                journal.MailButton.isOn = true;
                journal.OnMail(true);

                // Measured a frame later, the row keeps the height of its text and stays in sight.
                world.Frames(2);
                var row = journal.ScrollOptimizer.GetComponentInChildren<JournalMessagePanelElements>();
                Assert.Equal("muster at dawn", row.Message.text);
                // Showing the mail tab took unread from 1 to 0.
                Assert.Equal(0, world.Client.Mail.Generic.Unread);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheClanChatsRequestButtonPostsAHelpRequestToTheClan()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);

                var dialog = MessageBoxLayer.Instantiate();
                // The cancel button's label, as its prefab holds it.
                new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(dialog.CancelButton.transform, false);
                // The request button opens the message box created above, whose input field takes
                // the request text.
                Share.PrimaryScenes.Chat.OnRequestTroopsClick();
                dialog.InputField.text = "need archers";
                dialog.OnAction();
                world.RunUntil(() => world.Client.Clan.Chat.Any());

                var request = world.Client.Clan.Chat.Single();
                Assert.Equal("need archers", request.Header.Text);
                Assert.Equal(10, ((RequestHelpMessageBody)request.Body).Total);
                // NextRequest is pushed past the city's now.
                Assert.True(Share.City.Weapons.ClanUnits.NextRequest > Share.City.Now);
                // The request shows as a row of the clan tab.
                var row = Share.PrimaryScenes.Chat.ClanMessagesContent.GetComponentInChildren<ChatMessage>();
                Assert.Equal("need archers", row.MessageText.text);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheWarScreensReserveButtonBetweenWarsOpensTheReserveWhereATappedUnitGoes()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                // The war reserve asks for the bunker.
                BunkerBuilt(world);
                // A melee unit is produced in new barracks and finished at once.
                var barracks = Share.City.Buildings.IndexOf(world.Built<ProducerBuilding>(PlainConfig.Barracks));
                Share.CityService.Produce(barracks, Share.ConfigCity.Unit[PlainConfig.Melee], 1, true);
                Share.CityService.ImmediateComplete(barracks);

                // With no other clan, joining wars opens the war screen between wars.
                var dialog = MessageBoxLayer.Instantiate();
                // The war block's button asks for confirmation in the message box created just
                // before.
                Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
                dialog.OnAction();
                world.RunUntil(() => Object.FindObjectOfType<ClanWarsNoWarLayer>() != null);
                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnReserveButtonClick();
                // Counted after the reserve opens and before the tap.
                var melee = Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee);
                var reserve = Object.FindObjectOfType<ClanWarsReserveLayer>();
                var unit = reserve.BaseArmyContent.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton;
                var tap = new PointerEventData(EventSystem.current);
                // Pointer down then up on the unit's button makes one tap, which sends one melee
                // unit.
                unit.OnPointerDown(tap);
                unit.OnPointerUp(tap);

                // SentToClanReserve counts weight, so one unit adds the melee's Weight.
                Assert.Equal(Share.ConfigCity.Unit[PlainConfig.Melee].Weight, Share.City.Weapons.SentToClanReserve);
                Assert.Equal(melee - 1, Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee));
                // Reopened, the screen lists the base army again in rows from the pool.
                reserve.Header.OnClose();
                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnReserveButtonClick();
                Assert.True(reserve.BaseArmyContent.GetChild(0).gameObject.activeSelf);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheDonateWindowSendsAUnitToTheClanMateWhoAsked()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2, Open = true }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var barracks = Share.City.Buildings.IndexOf(world.Built<ProducerBuilding>(PlainConfig.Barracks));
                Share.CityService.Produce(barracks, Share.ConfigCity.Unit[PlainConfig.Melee], 1, true);
                Share.CityService.ImmediateComplete(barracks);
                var mate = world.Another();
                mate.Clan.Join(Share.User.Clan, 0, r => { });
                world.RunUntil(() => mate.User.Clan.Valid);
                // The mate asks the clan for help; the request reaches this client's clan chat.
                mate.Clan.RequestHelp("need one", true, null, true);
                world.RunUntil(() => world.Client.Clan.Chat.Any(m => m.Body is RequestHelpMessageBody));

                // The donate window opens straight for that request.
                Share.PrimaryScenes.ShowChooseTroopsForHelp(world.Client.Clan.Chat.Single(m => m.Body is RequestHelpMessageBody));
                var melee = Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee);
                // The first unit panel's button donates one unit.
                Object.FindObjectOfType<ChooseTroopsForHelpLayer>().Content.GetChild(0).GetComponent<WeaponPanelScript>().OnButton();
                // The mate's copy and this city's reply come on two connections, in either order.
                world.RunUntil(() => mate.User.City.Weapons.ClanUnits.Weight > 0 && Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee) == melee - 1);

                // The mate's clan units now weigh 1.
                Assert.Equal(1, mate.User.City.Weapons.ClanUnits.Weight);
                Assert.Equal(melee - 1, Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee));
            }
        }
    }
}
