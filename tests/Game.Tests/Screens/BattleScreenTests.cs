using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Game.Tests.Services;
using GameServer;
using TMPro;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Screens
{
    public class BattleScreenTests
    {
        [Fact]
        public void ATapOnTheFoundBaseStartsTheFightAndEachFrameTicksIt()
        {
            // A Home world, released at the end of the test by the using block.
            using (var world = ScreenWorld.Home())
            {
                Train(world);
                var scene = Share.PrimaryScenes.BattleScene;
                scene.FindEnemy();
                // The battle scene must be on top with its battle loaded before the warm-up frames
                // are counted.
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                // The scene takes taps 0.3 s after its first frame warms the effects up; the
                // victim's base is laid out at random, the field's corner is free.
                world.Frames(11);
                // The count before the tap; the tap must take exactly one from the first weapon
                // slot.
                var count = scene.Battle.Weapons[0].Count;
                // The ground point (1, 0, 1) projected to screen pixels with the battle camera, so
                // the tap lands on the field's corner.
                Tap(world, Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(1, 0, 1)));
                Assert.True(Share.Client.Battle.Fighting);
                var tick = scene.Battle.CurrentTick;
                // Thirty frames of 33 ms make 990 ms, or 19.8 ticks of 50 ms, hence the range of
                // 19 to 21 below.
                world.Frames(30);

                Assert.Equal(count - 1, scene.Battle.Weapons[0].Count);
                // A tick is 50 ms, a frame here 33 ms.
                Assert.InRange(scene.Battle.CurrentTick - tick, 19, 21);
            }
        }

        /// <summary>
        /// A pause followed by a resume, as the app sends when it goes to the background and back,
        /// must not stop a later tap from starting the fight.
        /// </summary>
        [Fact]
        public void ATapAfterTheAppCameBackFromTheBackgroundStartsTheFight()
        {
            using (var world = ScreenWorld.Home())
            {
                Train(world);
                var scene = Share.PrimaryScenes.BattleScene;
                scene.FindEnemy();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                world.Frames(11);
                var layer = Object.FindObjectOfType<BattleLayer>();
                // SendMessage calls the layer's OnApplicationPause by name with the paused flag.
                layer.SendMessage("OnApplicationPause", true);
                layer.SendMessage("OnApplicationPause", false);

                Tap(world, Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(1, 0, 1)));

                Assert.True(Share.Client.Battle.Fighting);
            }
        }

        /// <summary>
        /// Ending before any unit is placed cancels the raid, and the scene goes home only after
        /// the server answers.
        /// </summary>
        [Fact]
        public void TheEndButtonBeforeTheFightCancelsTheRaidAndGoesBackHomeOnceTheServerReleasesIt()
        {
            using (var world = ScreenWorld.Home())
            {
                Train(world);
                var scene = Share.PrimaryScenes.BattleScene;
                scene.FindEnemy();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                Object.FindObjectOfType<BattleLayer>().OnEndBattle();
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.HomeScene);

                Assert.Same(Share.PrimaryScenes.HomeScene, Share.Scenes.TopScene);
                Assert.False(Share.Client.Battle.HasBattle);
                // The freezer that held the UI while the server answered must be released again.
                Assert.False(Share.UiEngine.Freezer.Freezed());
            }
        }

        /// <summary>
        /// The home screen's robot wave plays as a replay on the player's own base, at fake level
        /// 100.
        /// </summary>
        [Fact]
        public void TheRobotWaveButtonPlaysTheWaveOnTheBaseAndTheSceneTicksIt()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = Share.PrimaryScenes.BattleScene;
                world.Frames(1);
                // One frame runs first so that the home layer has updated before its wave button
                // is checked and pressed.
                Assert.True(Share.PrimaryScenes.HomeScene.Layer.RoboWaves.gameObject.activeSelf);

                Wave();
                // Tick 100 gives the replay time to deploy units, which the check of fewer than
                // three left in the first slot relies on.
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle.CurrentTick > 100);

                Assert.Equal(100, scene.Battle.FakeLevel);
                Assert.Equal(BattleMode.Replay, scene.Battle.Mode);
                Assert.Equal(Share.User.Id, scene.Battle.Defender.Id);
                Assert.True(scene.Battle.Weapons[0].Count < 3);
                // Fast forward, held until the robots loot the base.
                Object.FindObjectOfType<ReplayLayer>().OnFastDown();
                // The summary's gold rises only once the robots take loot from the base.
                world.RunUntil(() => scene.Battle.Summary.Resources.Gold > 0);
                Assert.True(scene.Battle.Summary.Resources.Gold > 0);
                // No exception may have been recorded by the world during any of the frames above.
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// A campaign level opened from the sea and fought with the home army: the scene gets the
        /// level's info, and the battle is a PvE battle at level 1 holding all the trained melee
        /// units.
        /// </summary>
        [Fact]
        public void ACampaignLevelsBattleWithTheBaseArmyOpensTheLevelOnTheBattleScene()
        {
            using (var world = ScreenWorld.Home())
            {
                Train(world);
                PveScreenTests.OpenSea(world);
                var scene = Share.PrimaryScenes.BattleScene;

                // The campaign's icon on the sea opens its screen with the attackable level selected,
                // so the level's button starts its battle.
                Object.FindObjectsOfType<PveIcon>().Single(i => i.name.StartsWith("PveCampaing")).OnClickButton();
                // The campaign layer must be open before its level widget can be found and
                // pressed.
                world.RunUntil(() => Share.PrimaryScenes.PveScene.InCampaignLayer);
                Object.FindObjectOfType<OPveLevel>().Pressed();
                Share.PrimaryScenes.PveWhatArmyScene.Layer.OnBaseButton();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);

                Assert.Same(Share.ConfigCity.Campaign.LevelInfo(PlainConfig.Campaign, 1), scene.PveLevel);
                Assert.True(scene.Battle.Pve);
                Assert.Equal(1, scene.Battle.Level);
                // Every melee unit the city has produced must be in the battle's first weapon
                // slot.
                Assert.Equal(Share.City.Weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee), scene.Battle.Weapons[0].Count);
                // The level's loot lies in its storages.
                Assert.Equal(300, scene.Battle.Defender.TotalResources[ResourceId.Gold]);
            }
        }

        [Fact]
        public void TheTutorialsRobotAttackReplaysOnTheCityItsCannonDefendsAndLeavesGravesATapCollects()
        {
            using (var world = ScreenWorld.NewPlayer())
            {
                var scene = Share.PrimaryScenes.BattleScene;
                var dialog = Share.PrimaryScenes.QuestDialog;
                // The intro's end, the cannon, the campaign's first level and the line after it take
                // the tutorial to the robots.
                Share.Client.Pve.TapClose(PlainConfig.TutorialStart, true);
                // Built puts a finished cannon in the city. The two quests are then completed by
                // debug calls, so the tutorial reaches the robots without the level being played.
                world.Built<TowerBuilding>(PlainConfig.Cannon);
                Share.Client.Debug.CompleteQuest(100040);
                Share.Client.Debug.CompleteQuest(100045);
                // The ?. keeps the condition false while no battle exists yet. Past tick 30, the
                // replay is known to be running.
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle?.CurrentTick > 30);
                // Fake level 1 here, where the home screen's wave uses 100.
                Assert.Equal(1, scene.Battle.FakeLevel);
                Assert.Equal(BattleMode.Replay, scene.Battle.Mode);

                // The replay waits on the robots' dialog, then plays to its end.
                world.RunUntil(() => { dialog.OnClick(); return !dialog.Active; });
                // The scene leaves only when the replay has played to its end.
                world.RunUntil(() => Share.Scenes.TopScene != scene);
                Assert.Equal(100055, QuestsUtils.TutorialQuest());
                var graves = Obstacles().Where(o => o.IsGrave).ToArray();
                Assert.NotEmpty(graves);

                // The gold before the tap. One tap on any grave collects all of them at 10 gold
                // each, so 3 graves give 30.
                var gold = (int)Share.City.Resources.Value.Gold;
                CityScreenTests.Tap(world, graves[0].Position);
                Assert.Equal(gold + 10 * graves.Length, (int)Share.City.Resources.Value.Gold);
                Assert.DoesNotContain(Obstacles(), o => o.IsGrave);
                Assert.Empty(world.Exceptions);
            }
        }

        /// <summary>
        /// Reads the city's obstacles through Count and the indexer, afresh on each call, so the
        /// check after the tap sees the current list.
        /// </summary>
        private static IEnumerable<Obstacle> Obstacles() => Enumerable.Range(0, Share.City.Obstacles.Count).Select(i => Share.City.Obstacles[i]);

        /// <summary>
        /// Twenty melee units attack campaign level 1 through the campaign layer. Ending right
        /// after the first star and confirming keeps exactly one star and shows the result screen.
        /// </summary>
        [Fact]
        public void ACampaignLevelsRaidEndedAtItsFirstStarKeepsTheStarAndShowsTheResult()
        {
            using (var world = ScreenWorld.Home())
            {
                Train(world, 20);
                var level = Share.ConfigCity.Campaign.LevelInfo(PlainConfig.Campaign, 1);
                var scene = Share.PrimaryScenes.BattleScene;
                ScreenWorld.Screen<PveCampaignLayer>().PveBattle(level);
                Share.PrimaryScenes.PveWhatArmyScene.Layer.OnBaseButton();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                world.Frames(11);

                // A finger held west of the level's base puts the army down; the raid is ended at its
                // first star.
                Hold(world, Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(12, 0, 22)), 60);
                // The wait stops at the first star, and the end button is pressed at once so no
                // second star can be won.
                world.RunUntil(() => scene.Battle.Summary.Stars > 0);
                Object.FindObjectOfType<BattleLayer>().OnEndBattle();
                // Confirms the message box that the end button opens during a fight.
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                world.RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer>);
                world.Frames(3);

                // The level's status keeps the one star won before the end.
                Assert.Equal(1, Share.User.Pve.LevelStatus(PlainConfig.Campaign, 1).Stars);
                // The result shows once its pictures have loaded.
                Assert.True(Assert.IsType<LayeredScene<BattleCompleteLayer>>(Share.Scenes.TopScene).Layer.Active);
            }
        }

        [Fact]
        public void TheRobotWaveReplaysEndButtonLeavesItForHome()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = Share.PrimaryScenes.BattleScene;
                Wave();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle.CurrentTick > 0);

                // The asserts follow with no frames run, so the return home and the cleared battle
                // happen inside this call.
                Object.FindObjectOfType<ReplayLayer>().OnEndBattle();

                Assert.Same(Share.PrimaryScenes.HomeScene, Share.Scenes.TopScene);
                Assert.Null(Share.Client.Battle.Battle);
            }
        }

        /// <summary>
        /// A second player's raid shows in the journal. Its replay plays that same battle and
        /// returns to the journal, and its revenge starts a live battle against the raider, marked
        /// as revenge.
        /// </summary>
        [Fact]
        public void TheJournalsReplayPlaysTheRaidOnTheBaseAndItsRevengeAttacksTheRaider()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = Share.PrimaryScenes.BattleScene;
                // A second client in the same world, which does the raiding.
                var raider = world.Another();
                var raid = Raided(world, raider);
                var row = Object.FindObjectOfType<JournalLayer>().ScrollOptimizer.GetComponentInChildren<JournalBattlePanelElements>();
                // The player gets clan units before the revenge attack starts.
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 3);
                row.OnReplay();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle?.CurrentTick > 0);
                Assert.Equal(raid.Id, scene.Battle.Id);
                Assert.Equal(BattleMode.Replay, scene.Battle.Mode);

                // The replay's end goes back to the journal.
                Object.FindObjectOfType<ReplayLayer>().OnEndBattle();
                Assert.Same(Share.PrimaryScenes.JournalScene, Share.Scenes.TopScene);
                row.OnRevenge();
                // The mode Battle rather than Replay tells the revenge apart from the replay on
                // the same scene.
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle?.Mode == BattleMode.Battle);
                Assert.Equal(raider.User.Id, scene.Battle.Defender.Id);
                Assert.True(scene.Battle.Attacker.Revenge);
            }
        }

        /// <summary>
        /// A unit whose death comes without a pause must stop its own movement sound and start its
        /// death sound.
        /// </summary>
        [Fact]
        public void AUnitThatDiesAtOnceStopsItsOwnMovementSound()
        {
            using (var world = ScreenWorld.Home())
            {
                ScreenWorld.SoundAndMusicOn();
                var links = Share.PrefabLinks.AudioLinks;
                // No entries, and a Default with named test clips at full volume, so the two
                // sounds can be told apart by name in the effects list.
                links.Units = new AudioUnitCollection { Entries = new AudioUnitEntry[0], Default = new AudioUnitEntry(links.Units.Default)
                    { MovementClipPath = SystemScreenTests.Clip("Move"), MovementVolume = 1f, DeathClipPath = SystemScreenTests.Clip("Death"), DeathVolume = 1f } };
                var type = Share.ConfigCity.Unit[PlainConfig.Melee].Id;
                // The same unit type and 7 are passed to DoDeath below, so the death refers to the
                // unit whose movement sound plays here.
                Share.SoundManager.PlayUnitMovementSound(type, 7, FVector.Zero, true);
                world.RunUntil(() => SystemScreenTests.Effects().Contains("Move"));

                // As the unit's shooter component calls it, on a model without a pause before the effect.
                new GameObject("Unit").AddComponent<BattleUnitDeath>().DoDeath(false, type, 7);

                // The movement clip must already be gone right after DoDeath returns, with no
                // frame in between.
                Assert.DoesNotContain("Move", SystemScreenTests.Effects());
                Assert.Contains("Death", SystemScreenTests.Effects());
            }
        }

        // The journal opened, and the raider's raid on the player fought out until its row shows there.
        internal static Battle Raided(ScreenWorld world, BelriNex.Client.Net.Client raider)
        {
            // The journal is opened before the raid, so its list is there to show the new row.
            Object.FindObjectOfType<HomeSceneLayer>().OnJournal();
            var journal = Object.FindObjectOfType<JournalLayer>();

            // Clan units give the raider an army. VictimFound hands over the battle that the
            // attack starts.
            raider.Debug.AddClanUnits(raider.City.Config.Unit[PlainConfig.Melee], 1, 3);
            Battle raid = null;
            raider.Battle.VictimFound += (battle, revenge) => raid = battle;
            raider.Battle.Attack(true);
            world.RunUntil(() => raid != null);
            // The raid is fought out from the raider's client until it is done.
            BattleServiceTests.Fight(world, raider, raid);
            // The row appears only some frames after the fight, so the helper waits for it before
            // returning.
            world.RunUntil(() => journal.ScrollOptimizer.GetComponentInChildren<JournalBattlePanelElements>() != null);
            return raid;
        }

        // The robot wave block tapped, and its tip's attack on the next wave after HQ level 1's.
        private static void Wave()
        {
            // The block's click comes first, since it opens the tip whose button is then pressed.
            Share.PrimaryScenes.HomeScene.Layer.RoboWaves.OnClick();
            Share.PrimaryScenes.HomeScene.Layer.RoboWaves.GetComponentInChildren<RobowaveBigTipController>().OnButtonClick();
        }

        // Melee units (three unless told) trained in a barracks.
        private static void Train(ScreenWorld world, int count = 3)
        {
            // Built returns the barracks placed in the city, and its Index names it to the city
            // service.
            var barracks = world.Built<ProducerBuilding>(PlainConfig.Barracks);
            Share.CityService.Produce(barracks.Index, Share.ConfigCity.Unit[PlainConfig.Melee], count, true);
            // Finishes the production at once, so the units are ready without waiting frames.
            Share.CityService.ImmediateComplete(barracks.Index);
        }

        /// <summary>
        /// A tap is a hold of two frames.
        /// </summary>
        private static void Tap(ScreenWorld world, Vector2 point) => Hold(world, point, 2);

        // A finger on the screen at a point for some frames, as a device reports it.
        private static void Hold(ScreenWorld world, Vector2 point, int frames)
        {
            Input.mousePresent = false;
            Input.touchSupported = true;
            // Began for the given frames, then one frame of Ended, so the game sees both the press
            // and the lift.
            Input.Touches.Add(new UnityEngine.Touch { fingerId = 0, position = point, phase = TouchPhase.Began });
            world.Frames(frames);
            Input.Touches[0] = new UnityEngine.Touch { fingerId = 0, position = point, phase = TouchPhase.Ended };
            world.Frames(1);
            // The list is cleared and the mouse put back, so later input in the same world starts
            // from mouse input again.
            Input.Touches.Clear();
            Input.touchSupported = false;
            Input.mousePresent = true;
        }
    }
}
