using BelriNex.Model.Clan;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Scroll;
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
    }
}
