/*
 * These tests drive whole game screens through a ScreenWorld and cover admin entry, the debug,
 * demo and editor modes, error reports, audio, the new-player intro, quest dialogs and the F1 time
 * scale. Each test opens its world in a using block and advances it with RunUntil or Frames. It
 * acts through layer handlers or taps, then reads results from the Share statics or from the
 * playing AudioSources. The static helpers at the bottom register clips and list what is currently
 * playing.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Intro;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Common.Net;
using GameServer;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Screens
{
    public class SystemScreenTests
    {
        /// <summary>
        /// An empty component, so that Bugreport gets a MonoBehaviour on a fresh GameObject to run
        /// on.
        /// </summary>
        private class Host : MonoBehaviour { }

        [Fact]
        public void AdminCredentialsEnterAsThePlayerTheyName()
        {
            using (var world = ScreenWorld.Home())
            {
                // A second user in the same world; its Id is what the admin credentials name, so a
                // switch to it proves the credentials were used.
                var other = world.Another();

                // As Main's admin mode sets them before it enters.
                world.Client.AuthData = AuthData.CreateAdmin("admin", "secret", other.User.Id);
                // Entering does not finish in the same call, so the test advances frames until the
                // client's user changes.
                world.Client.Enter();
                world.RunUntil(() => world.Client.User.Id == other.User.Id);

                Assert.Equal(other.User.Id, world.Client.User.Id);
            }
        }

        [Fact]
        public void TheDebugBaseBuilderBuildsAndRaisesEveryBuildingToTheNextHqLevel()
        {
            using (var world = ScreenWorld.Home(GameMode.Debug))
            {
                // The base builder opens from the settings layer and asks for confirmation, and
                // OnAction accepts it; all three steps are needed before the city changes.
                Share.PrimaryScenes.HomeScene.Layer.OnSettings();
                Object.FindObjectOfType<SettingsLayer>().OnBuildBase();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();

                // After the build, the HQ is at level 2, a cannon exists and no workers are left
                // busy.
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
                // The demo base has a fixed layout, so the cannon's exact position shows which
                // base was loaded.
                Assert.Equal(new FVector(22.5f, 29.5f), cannon.Position);
                Assert.NotNull(Share.City.Buildings.FindByDescripitionId(PlainConfig.GoldStorage));
            }
        }

        [Fact]
        public void TheEditorsButtonsRaiseOrRemoveOneBuildingAndTheSettingsLoadBringsBackTheSavedCity()
        {
            using (var world = ScreenWorld.Home(GameMode.Editor))
            {
                // The mine is kept by index so that it can be found again after the load replaces
                // the city's buildings.
                var count = Share.City.Buildings.Count;
                var mine = Share.City.Buildings.First(b => b is BelriNex.Model.User.MineBuilding).Index;
                // The first tap collects the mine, the second selects it.
                CityScreenTests.Tap(world, Share.City.Buildings[mine].Position);
                CityScreenTests.Tap(world, Share.City.Buildings[mine].Position);
                // The info layer appears only after a few frames, so it is looked up after them.
                Object.FindObjectOfType<SelectionLayer>().InfoButton.Button.onClick.Invoke();
                world.Frames(3);
                var info = Object.FindObjectOfType<BuildingInfoLayer>();
                info.PlusLevel();
                Share.PrimaryScenes.HomeScene.Layer.OnSettings();
                var settings = Object.FindObjectOfType<SettingsLayer>();
                // The save comes after PlusLevel, so the saved city holds the raised level that
                // the load must bring back as 2.
                settings.OnSave();

                // Removing after the save makes the count drop by one, and the load has to restore
                // exactly that building.
                info.RemoveBuilding();
                Assert.Equal(count - 1, Share.City.Buildings.Count);
                settings.OnLoad();
                Assert.Equal(count, Share.City.Buildings.Count);
                Assert.Equal(2, Share.City.Buildings[mine].Level);
                // Exceptions caught during the frames would otherwise go unseen, because the
                // asserts above check only city state.
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void ALoggedErrorIsKeptForTheNextReportOnceAndWithinTheLimit()
        {
            // A bare world with no screens, which is enough for a Bugreport.
            using (new ScreenWorld())
            {
                // The second argument is the limit that this test uses up: "boom" and "crash" are
                // two distinct errors, and after them "fourth" is no longer kept.
                var report = new Bugreport(new GameObject("Main").AddComponent<Host>(), 2);
                try
                {
                    report.CompleteInit();
                    // With nothing logged, there is nothing to send, and the call returns false.
                    Assert.False(report.SendErrorReport());

                    Debug.LogError("boom");
                    Assert.True(report.HasErrorInLog);
                    Assert.True(report.SendErrorReport());
                    // Sending clears the flag, so each logged error is reported at most once.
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
                    // This is set in finally so that it runs even when an assert above throws.
                    report.LogMessageReceive = false;
                }
            }
        }

        [Fact]
        public void TheSoundAndMusicTogglesPlayTheHomeScenesEffectsAtItsVolumeAndItsMusicFromItsFilesAndATapTurnsTheMusicOff()
        {
            using (var world = ScreenWorld.Home())
            {
                ScreenWorld.SoundAndMusicOn();
                // Music counts every playing source that has a clip, so the wait ends once three
                // are playing.
                world.RunUntil(() => Music().Length == 3);

                Assert.Equal(SoundSet.HomeScene, Share.SoundManager.CurrentSoundSet);
                Assert.Equal(1f, Share.AudioEngine.EffectsVolume);
                Assert.Equal(new[] { "EnvironmentMusic", "LandSound", "SkySound" }, Music());

                // The toggle calls its handler, as in its prefab.
                var settings = Object.FindObjectOfType<SettingsLayer>();
                settings.Music.OnPointerClick(new PointerEventData(EventSystem.current));
                settings.OnMusicChanged();
                // The click flips the toggle off, and the handler then mutes the engine, which
                // stops all three sources.
                Assert.False(settings.Music.isOn);
                Assert.True(Share.AudioEngine.MusicMute);
                Assert.Empty(Music());
            }
        }

        [Fact]
        public void TheHomeMusicPlaysAtTheMusicVolumeAgainAfterAMuteAndFollowsItsChanges()
        {
            using (var world = ScreenWorld.Home())
            {
                // The volume is set before sound is turned on, so the first start already uses
                // 0.5.
                Share.AudioEngine.MusicVolume = 0.5f;
                ScreenWorld.SoundAndMusicOn();
                world.RunUntil(() => Music().Length == 3);
                // Muting and unmuting restarts the music, and the test waits again for all three
                // sources.
                Share.AudioEngine.MusicMute = true;
                Share.AudioEngine.MusicMute = false;
                world.RunUntil(() => Music().Length == 3);
                // The volumes are read before the change, so half holds the values that the
                // restart used.
                var half = MusicVolumes();
                Share.AudioEngine.MusicVolume = 1f;

                // After the unmute the sources come back at 0.5, not at a default, and they follow
                // the change to 1 without a restart.
                Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, half);
                Assert.Equal(new[] { 1f, 1f, 1f }, MusicVolumes());
            }
        }

        [Fact]
        public void AUnitsEngineSoundStopsWhenTheUnitIsDestroyed()
        {
            using (var world = ScreenWorld.Home())
            {
                ScreenWorld.SoundAndMusicOn();
                var links = Share.PrefabLinks.AudioLinks;
                // With no entries, the test expects the default's registered Engine clip, at
                // volume 1, to play for HelicopterMotor.
                links.Engines = new AudioEngineCollection { Entries = new AudioEngineEntry[0],
                    Default = new AudioEngineEntry(links.Engines.Default) { ClipPath = Clip("Engine"), Volume = 1f } };
                var unit = new GameObject("Unit");
                unit.AddComponent<AudioUnitEngine>().Sound = EngineSound.HelicopterMotor;
                world.RunUntil(() => Effects().Contains("Engine"));

                Object.Destroy(unit);
                // Object.Destroy takes effect at the end of the frame, so one frame must pass
                // before the sound can be checked.
                world.Frames(1);

                Assert.DoesNotContain("Engine", Effects());
            }
        }

        [Fact]
        public void AnEffectWithItsOwnClipIsHeardAtTheCamerasDistance()
        {
            using (var world = ScreenWorld.Home())
            {
                ScreenWorld.SoundAndMusicOn();
                var effect = new GameObject("Effect").AddComponent<AudioEffectOnEnable>();
                // 60 × 44100 samples at 44100 Hz mono is 60 seconds, so the clip is still playing
                // when it is checked.
                effect.Snd = AudioClip.Create("Effect", 60 * 44100, 1, 44100, false);
                world.RunUntil(() => Effects().Contains("Effect"));

                var source = effect.GetComponent<AudioSource>();
                // The effect must sit between the source's minimum and maximum distance from the
                // camera, so that it is neither cut off nor at full level.
                Assert.InRange(Vector3.Distance(Share.Graphics.Camera3D.CameraRaw.transform.position, effect.transform.position), source.minDistance, source.maxDistance);
            }
        }

        /// <summary>
        /// A minute-long clip at the given resources path, which it returns.
        /// </summary>
        internal static string Clip(string path)
        {
            // The clip gets the path as its name, and this is the name that Effects and Music
            // report.
            Resources.Register(path, AudioClip.Create(path, 60 * 44100, 1, 44100, false));
            return path;
        }

        /// <summary>
        /// The names are unordered, so callers use Contains rather than comparing whole arrays.
        /// </summary>
        internal static string[] Effects() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null)
            .Select(s => s.clip.name).ToArray();

        /// <summary>
        /// The volumes are unordered, which is safe only when every playing source is expected to
        /// have the same volume.
        /// </summary>
        private static float[] MusicVolumes() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null)
            .Select(s => s.volume).ToArray();

        /// <summary>
        /// The filter is the same as in Effects; sorting by name lets a test compare against a
        /// fixed alphabetical array.
        /// </summary>
        private static string[] Music() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null)
            .Select(s => s.clip.name).OrderBy(n => n).ToArray();

        [Fact]
        public void ANewPlayersFirstTutorialDialogPlaysTheIntroWhoseEndInTheCityClosesTheFirstQuest()
        {
            using (var world = ScreenWorld.NewPlayer())
            {
                var speakers = Intro(world);

                // Each entry is the name of a dialog element clone, in the order the dialogs
                // appeared.
                Assert.Equal(new[] { "None(Clone)", "IntroRobot1(Clone)", "IntroBrender(Clone)", "IntroJames(Clone)" }, speakers);
                Assert.Same(Share.PrimaryScenes.HomeScene, Share.Scenes.TopScene);
                Assert.Equal(100025, QuestsUtils.TutorialQuest());
            }
        }

        /// <summary>
        /// A new player's first dialog tapped through to the intro, and the intro's dialogs to its
        /// end in the city: the intro's speakers.
        /// </summary>
        internal static List<string> Intro(ScreenWorld world)
        {
            var intro = Share.PrimaryScenes.IntroScene;
            var dialog = Share.PrimaryScenes.QuestDialog;
            // The tutorial's start quest opens this dialog by itself, and the test waits for it.
            world.RunUntil(() => dialog.Active);
            Assert.Equal(PlainConfig.TutorialStart, dialog.Quest);
            // The predicate clicks once per evaluation until the dialog closes, so dialogs of any
            // length are tapped through.
            world.RunUntil(() => { dialog.OnClick(); return !dialog.Active; });
            // Closing the first dialog leads into the intro scene.
            world.RunUntil(() => Share.Scenes.TopScene == intro);
            var characters = Object.FindObjectOfType<CharactersController>();
            var speakers = new List<string>();
            // The movie's animation calls each dialog after the first, and ends on the second
            // scene's ship.
            for (var i = 0; i < 4; ++i)
            {
                // The first intro dialog opens by itself; the later ones need characters.Dialog.
                if (i > 0)
                    characters.Dialog();
                world.RunUntil(() => dialog.Active);
                // Single requires exactly one element to exist at that moment; its name is the
                // speaker.
                speakers.Add(Object.FindObjectsOfType<QuestDialogLayerElement>().Single().name);
                world.RunUntil(() => { dialog.OnClick(); return !dialog.Active; });
            }
            characters.GoScene2();
            // Ending the ship animation finishes the intro and returns to the home scene.
            Object.FindObjectOfType<Scene2ShipController>().OnEndAnimation();
            return speakers;
        }

        [Fact]
        public void ADialogShownAfterACustomMessageWasResetPlaysPastItsFirstLine()
        {
            using (var world = ScreenWorld.Home())
            {
                var dialog = Share.PrimaryScenes.QuestDialog;
                world.RunUntil(() => Share.PrefabLinks.UiLinks.Npcs != null);
                dialog.ShowCustom("pirate", "Hello");
                // The reset comes between the custom message and the new dialog; without it the
                // later Show might start from the custom message's state.
                dialog.Reset();
                var lines = new[] { new DialogItem("pirate", "One", null), new DialogItem("pirate", "Two", null) };
                dialog.Show(new Dialog { Items = lines });
                // Only the active element shows the current line; inactive ones may also exist.
                var element = Object.FindObjectsOfType<QuestDialogLayerElement>().Single(e => e.gameObject.activeSelf);
                // The loop stops either when the dialog closes or when it reaches the second line;
                // the assert then tells the two apart.
                world.RunUntil(() => { dialog.OnClick(); return !dialog.Active || element.Text.text == "Two"; });

                Assert.True(dialog.Active);
            }
        }

        [Fact]
        public void F1SlowsTheGameAndASecondF1BringsItBack()
        {
            using (var world = ScreenWorld.Home())
            {
                Press(world, KeyCode.F1);
                Assert.Equal(0.1f, Time.timeScale);
                Press(world, KeyCode.F1);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        /// <summary>
        /// The key is held for one frame and then released for one, so a handler that reads
        /// key-down sees exactly one press.
        /// </summary>
        private static void Press(ScreenWorld world, KeyCode key)
        {
            Input.SetKey(key, true);
            world.Frames(1);
            Input.SetKey(key, false);
            world.Frames(1);
        }
    }
}
