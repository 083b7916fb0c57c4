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
using Game.Tests.Services;
using GameServer;
using TMPro;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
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
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var search = ScreenWorld.Screen<ClanSearchScript>();
                // The row prefab the list is built from carries its item.
                search.ScrollOptimizer.Prefab = ScreenWorld.Screen<LeaderboardItem>().gameObject;
                search.ShowRecommendedClans();

                search.SearchString.text = " fox ";
                search.OnSearchButtonClick();
                world.RunUntil(() => !search.NoteText.gameObject.activeSelf);
                Assert.False(search.NoteText.gameObject.activeSelf);

                search.SearchString.text = "owl";
                search.OnSearchButtonClick();
                // Answers come in order: once a later search is answered, this one has been.
                var answered = false;
                world.Client.Info.FindClans("owl", null, _ => answered = true);
                world.RunUntil(() => answered);
                Assert.True(search.NoteText.gameObject.activeSelf);
            }
        }

        [Fact]
        public void TheTopPlayersTabListsThePlayersRowsFromTheLeague()
        {
            using (var world = ScreenWorld.Home())
            {
                Object.FindObjectOfType<HomeSceneLayer>().OnRatings();
                var panel = Object.FindObjectOfType<InfoAndRatingsLayer>().LeaderboardPanel;
                panel.TopPlayersScrollOptimizer.Prefab = ScreenWorld.Screen<LeaderboardItem>().gameObject;

                // The tabs share a toggle group, as in their prefab: one turns the others off.
                panel.TopPlayersTab.group = panel.MyLeagueTab.group;
                panel.TopPlayersTab.isOn = true;
                panel.OnTopPlayersTabChanged(true);
                world.RunUntil(() => panel.TopPlayersPanel.activeSelf);

                var row = panel.TopPlayersScrollOptimizer.ScrollRect.content.GetComponentInChildren<LeaderboardItem>();
                Assert.Equal(Share.User.Id, row.Content.Id);
                Assert.True(row.OwnBackground.activeSelf);
            }
        }

        [Fact]
        public void TheProfileListsTheSpellsOfThePlayersSpellFactory()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Built<ProducerBuilding>(PlainConfig.SpellFactory);

                var panel = ScreenWorld.Screen<UserInfoPanel>();
                panel.AchievementPanelPrefab = ScreenWorld.Screen<AchievementPanel>().gameObject;
                panel.SetUser(Share.User.Id);

                Assert.True(panel.SpellsLabel.activeSelf);
                Assert.Equal(PlainConfig.Explosion, panel.SpellsContent.GetComponentInChildren<WeaponPanelScript>().DescriptionId);
            }
        }

        [Fact]
        public void AVisitShowsTheOtherPlayersCity()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = BattleServiceTests.Raid(world).Defender.Id;
                world.Client.Battle.Close(null);

                var scene = Share.PrimaryScenes.ShowSeeUser(other, true);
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
                world.Client.Clan.Mail("muster at dawn", r => { });
                world.RunUntil(() => world.Client.Mail.Generic.Any());

                Object.FindObjectOfType<HomeSceneLayer>().OnJournal();
                var journal = Object.FindObjectOfType<JournalLayer>();
                var panel = ScreenWorld.Screen<JournalMessagePanelElements>();
                panel.TimeAgo.gameObject.AddComponent<TextMeshProUGUI>();
                journal.ScrollOptimizer.MessagePrefab = panel.gameObject;
                // It opens on the defence tab: the mail stays unread until its own tab is shown.
                Assert.Equal(1, world.Client.Mail.Generic.Unread);
                journal.MailButton.isOn = true;
                journal.OnMail(true);

                var row = journal.ScrollOptimizer.GetComponentInChildren<JournalMessagePanelElements>();
                Assert.Equal("muster at dawn", row.Message.text);
                Assert.Equal(0, world.Client.Mail.Generic.Unread);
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
                Share.PrimaryScenes.Chat.OnRequestTroopsClick();
                dialog.InputField.text = "need archers";
                dialog.OnAction();
                world.RunUntil(() => world.Client.Clan.Chat.Any());

                var request = world.Client.Clan.Chat.Single();
                Assert.Equal("need archers", request.Header.Text);
                Assert.Equal(10, ((RequestHelpMessageBody)request.Body).Total);
                Assert.True(Share.City.Weapons.ClanUnits.NextRequest > Share.City.Now);
            }
        }

        [Fact]
        public void TheReserveScreenSendsATappedUnitToTheClanWarReserve()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var bunker = Share.City.Buildings.ClanBunker();
                world.Client.Debug.AddResource(ResourceId.Gold, 5000);
                Share.CityService.Upgrade(Share.City.Buildings.IndexOf(bunker));
                Share.CityService.ImmediateBuild(bunker.Worker().Owner.FindIndex(bunker));
                var barracks = Share.City.Buildings.IndexOf(world.Built<ProducerBuilding>(PlainConfig.Barracks));
                Share.CityService.Produce(barracks, Share.ConfigCity.Unit[PlainConfig.Melee], 1, true);
                Share.CityService.ImmediateComplete(barracks);

                // Nothing in the code opens the reserve screen: it is hosted as the program hosts
                // its other windows.
                ShareUtils.Push(new LayeredScene<ClanWarsReserveLayer>(Share.UiLayerManager, "ClanWarsReserve", BackingSceneMode.Transparent, LayerUiMode.Base));
                var unit = Object.FindObjectOfType<ClanWarsReserveLayer>().BaseArmyContent.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton;
                var tap = new PointerEventData(EventSystem.current);
                unit.OnPointerDown(tap);
                unit.OnPointerUp(tap);

                Assert.Equal(Share.ConfigCity.Unit[PlainConfig.Melee].Weight, Share.City.Weapons.SentToClanReserve);
                Assert.Equal(0, Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee));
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
                mate.Clan.RequestHelp("need one", true, null, true);
                world.RunUntil(() => world.Client.Clan.Chat.Any());

                Share.PrimaryScenes.ShowChooseTroopsForHelp(world.Client.Clan.Chat.Single());
                Object.FindObjectOfType<ChooseTroopsForHelpLayer>().Content.GetChild(0).GetComponent<WeaponPanelScript>().OnButton();
                world.RunUntil(() => mate.User.City.Weapons.ClanUnits.Weight > 0);

                Assert.Equal(1, mate.User.City.Weapons.ClanUnits.Weight);
                Assert.Equal(0, Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee));
            }
        }
    }
}
