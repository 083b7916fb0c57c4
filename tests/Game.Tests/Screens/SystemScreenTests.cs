using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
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
        public void TheDebugBaseBuilderBuildsAndRaisesEveryBuildingToTheNextHqLevel()
        {
            using (var world = ScreenWorld.Home(GameMode.Debug))
            {
                // The settings' debug button, on a layer of its own: the settings scene's PvE base
                // button has no label in its placeholder.
                ScreenWorld.Screen<SettingsLayer>().OnBuildBase();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();

                Assert.Equal(2, Share.User.HqLevel);
                Assert.NotNull(Share.City.Buildings.FindByDescripitionId(PlainConfig.Cannon));
                Assert.Equal(0, Share.City.Workers.Count);
            }
        }

        [Fact]
        public void DemoModeStartsOnTheDemoBase()
        {
            using (var world = ScreenWorld.Home(GameMode.Demo))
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
