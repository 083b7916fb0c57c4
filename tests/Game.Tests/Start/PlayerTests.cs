/*
 * Boots the player through ScreenWorld.Home and checks the Share state it leaves behind: the scene
 * stack, the signed-in user, the FPS label and the audio settings. The using block disposes the
 * world after each test.
 */
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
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
                // Id 1 and HQ level 1 come from the city the server sent, so these checks fail if
                // the boot stopped before that data arrived.
                Assert.Equal(new ObjectId(1), Share.User.Id);
                Assert.Equal(1, Share.User.HqLevel);
            }
        }

        [Fact]
        public void WithShowFpsOnTheHomeSceneShowsTheFramesPerSecondOfTheFocusedProgram()
        {
            using (var world = ScreenWorld.Home())
            {
                // The settings' hidden button, tapped five times.
                var settings = ScreenWorld.Screen<SettingsLayer>();
                for (var i = 0; i < 5; ++i)
                    settings.OnShowFps();
                // Three frames pass after the toggle so the label has been refreshed, and any text
                // passes the check.
                world.Frames(3);

                Assert.NotEmpty(Share.PrimaryScenes.HomeScene.Layer.FpsLabel.text);
            }
        }

        [Fact]
        public void TheSoundAndMusicChosenInARunHoldAtTheNextStart()
        {
            using (var world = ScreenWorld.Home())
            {
                ScreenWorld.SoundAndMusicOn();
                // Restart starts again in the same world, so the unmuted flags below must have
                // been kept from the first run.
                world.Restart();

                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.False(Share.AudioEngine.EffectsMute);
                Assert.False(Share.AudioEngine.MusicMute);
            }
        }
    }
}
