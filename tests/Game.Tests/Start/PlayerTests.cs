using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Common.Nexus;
using Game.Tests.Screens;
using Xunit;

namespace Game.Tests.Start
{
    public class PlayerTests
    {
        [Fact]
        public void MainBootsConnectsAndReachesTheHomeSceneWithTheCityTheServerSent()
        {
            // The player example's Main against the server stand-in, on the frame loop.
            using (ScreenWorld.Home())
            {
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.Equal(new ObjectId(1), Share.User.Id);
                Assert.Equal(1, Share.User.HqLevel);
            }
        }
    }
}
