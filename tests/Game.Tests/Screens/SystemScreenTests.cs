using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class SystemScreenTests
    {
        private class Host : MonoBehaviour { }

        [Fact]
        public void DemoModeStartsOnTheDemoBase()
        {
            using (var world = ScreenWorld.Demo())
            {
                Assert.True(Share.IsDemo);
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                var cannon = Share.City.Buildings.FindByDescripitionId(PlainConfig.Cannon);
                Assert.Equal(new FVector(22.5f, 29.5f), cannon.Position);
                Assert.NotNull(Share.City.Buildings.FindByDescripitionId(PlainConfig.GoldStorage));
            }
        }

        [Fact]
        public void ALoggedErrorIsKeptForTheNextReportOnceAndWithinTheLimit()
        {
            using (new ScreenWorld())
            {
                var report = new Bugreport(new GameObject("Main").AddComponent<Host>(), 2);
                try
                {
                    report.CompleteInit();
                    Assert.False(report.SendErrorReport());

                    Debug.LogError("boom");
                    Assert.True(report.HasErrorInLog);
                    Assert.True(report.SendErrorReport());
                    Assert.False(report.HasErrorInLog);

                    // The same text again is not a new error; a second one uses up the limit.
                    Debug.LogError("boom");
                    Assert.False(report.HasErrorInLog);
                    Debug.LogError("crash");
                    Debug.LogError("third");
                    Assert.True(report.SendErrorReport());
                    Debug.LogError("fourth");
                    Assert.False(report.HasErrorInLog);
                }
                finally
                {
                    report.LogMessageReceive = false;
                }
            }
        }
    }
}
