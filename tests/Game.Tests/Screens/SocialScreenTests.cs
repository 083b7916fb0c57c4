using System.Linq;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Client.Net;
using Xunit;

namespace Game.Tests.Screens
{
    public class SocialScreenTests
    {
        [Fact]
        public void TheJournalsMailTabShowsTheClanMailAndMarksItRead()
        {
            using (var world = ScreenWorld.Home())
            {
                var client = world.Client;
                client.Clan.Create(new ClanOptions { Name = "Owls", Icon = 1 }, r => { });
                world.RunUntil(() => client.User.Clan.Valid);
                client.Clan.Mail("gather at dawn", r => { });
                world.RunUntil(() => client.Mail.Generic.Any());
                Assert.Equal(1, client.Messages(MessageList.Mail).Unread);

                Share.PrimaryScenes.ShowJournalScene();
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.JournalScene);
                var journal = UnityEngine.Object.FindObjectOfType<JournalLayer>();
                journal.OnMail(true);

                Assert.False(journal.NoMessagesText.gameObject.activeSelf);
                Assert.Equal(0, client.Messages(MessageList.Mail).Unread);
            }
        }
    }
}
