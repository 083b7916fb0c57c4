using System.Linq;
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class ClanWarRatingsTests
    {
        [Fact]
        public void TheWarScreensRatingsButtonListsTheWarsClansAndAClansMembersAndItsDivisionsTabTheRules()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = SocialScreenTests.AtWar(world);
                // The labels' updater is the process's one, bound to the first test's client: the
                // labels show the enemy clan's info from the cache the war screen filled.
                world.RunUntil(() => world.Client.Info.Clan.Has(other.User.Clan));
                Object.FindObjectOfType<ClanWarsAttackLayer>().OnRatingsButtonClick();
                var layer = Object.FindObjectOfType<ClanWarsRatingsLayer>();
                var panel = layer.WarInfoPanel;
                ClanWarsMemeber[] Rows() => panel.Scroll.GetComponentsInChildren<ClanWarsMemeber>();
                world.RunUntil(() => panel.Clans.Count(c => c.Row.Name.text != "") == 2);

                // Neither clan has fought yet: both are listed with 0 points, the player's own selected.
                Assert.Equal(new[] { "Grey Owl", "Red Fox" }, panel.Clans.Take(2).Select(c => c.Row.Name.text));
                Assert.All(panel.Clans.Take(2), c => Assert.Equal("0", c.Row.Points.text));
                Assert.True(panel.Clans[1].Selected.activeSelf);
                Assert.Equal(Share.User.Id, Rows().Single().Content.Id);

                panel.Clans[0].GetComponent<Button>().onClick.Invoke();
                Assert.True(panel.Clans[0].Selected.activeSelf);
                Assert.Equal(other.User.Id, Rows().Single().Content.Id);
                // No battle with him yet: his row opens no battles menu.
                Rows().Single().GetComponent<Button>().onClick.Invoke();
                Assert.Null(Object.FindObjectOfType<ClanBattlesMenuLayer>());

                // A clan in no division is shown the divisions' info and the rules.
                layer.DivisionsInfoTab.OnPointerClick(new PointerEventData(EventSystem.current));
                world.Frames(2);
                Assert.True(layer.DivisionsInfoPanel.InfoPanel.activeInHierarchy);
                Assert.False(layer.DivisionsInfoPanel.MyClanPanel.activeSelf);
                Assert.Equal(6, layer.DivisionsInfoPanel.RulesContainer.childCount);
                Assert.Equal("Clan wars last several days. Each member can attack twice per war.", layer.DivisionsInfoPanel.RulesContainer.GetChild(0).GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void BetweenWarsTheRatingsOfAClanThatNeverFoughtSayItHasNoWars()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => Share.User.Clan.Valid);
                var dialog = MessageBoxLayer.Instantiate();
                Object.FindObjectOfType<HomeClanWarsBlock>().OnClanBattle();
                dialog.OnAction();
                world.RunUntil(() => Object.FindObjectOfType<ClanWarsNoWarLayer>() != null);

                Object.FindObjectOfType<ClanWarsNoWarLayer>().OnRatingsButtonClick();
                var panel = Object.FindObjectOfType<ClanWarsRatingsLayer>().WarInfoPanel;

                Assert.True(panel.NoWarsRoot.activeSelf);
                Assert.False(panel.WarInfoRoot.activeSelf || panel.LeftButton.activeSelf);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AWarTheNextWarTakesOverFromStaysAPastWarThroughTheNextWarsUpdates()
        {
            using (var world = ScreenWorld.Home())
            {
                SocialScreenTests.AtWar(world);
                var war = Share.PrimaryScenes.ClanWars.MyClanWar;
                var next = new BelriNex.Model.ClanWar.ClanWar(LogMaker.Console, new ObjectId(1), null);
                next.MakeNew(war.Info.Participants, war.Info.End, 0);

                // The server knows no past war yet: the war it ends goes to the past list, and
                // the next war's later updates keep it there.
                ClanWarClientUtils.PastWarsLoaded = false;
                ClanWarClientUtils.OnTodayWarUpdated(next);
                ClanWarClientUtils.OnTodayWarUpdated(next);
                Assert.Equal(war.Id, Assert.Single(ClanWarClientUtils.PastWarsInfos).Key.Id);
            }
        }
    }
}
