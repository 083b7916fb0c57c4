/*
 * Drives the sea map screens end to end on a program booted to its home scene, then checks the
 * player's map, ship hold, bunker, city resources and quests through Share. Clan units come from
 * the debug client, and each test waits for the city to see them before any picker reads them.
 * OpenSea opens the map and clicks through quest dialogues until it takes a finger. Touch turns
 * map cells into screen points, and Sail uses it to draw a route, press Start and load the ship
 * through the troop picker. Each world is disposed at the end of its test, so no frame of one test
 * runs in the next; the last test uses only a model map and a resource loader, with no world.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using GameServer;
using Unity.Utils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Touch = Unity.GameEngine.Touch;

namespace Game.Tests.Screens
{
    public class PveScreenTests
    {
        [Fact]
        public void ThePickersMaxAndOkLoadTheClanTroopsOntoTheShip()
        {
            using (var world = ScreenWorld.Home())
            {
                // The debug request goes through the server, so the next step waits until the
                // city's bunker reports some weight before the picker is opened.
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 3);
                world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
                var done = false;
                // The picker's completion callback only sets the flag, and the test asserts that
                // flag after OK.
                Share.PrimaryScenes.ShowPveArmyPickerScene(() => done = true);
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.PveArmyPickerScene);
                var picker = Share.PrimaryScenes.PveArmyPickerScene.Layer;

                // Max selects every bunker unit before OK loads them, so all three added units
                // should reach the ship.
                picker.OnMax();
                picker.OnOk();

                Assert.True(done);
                Assert.Equal(3, Share.User.Pve.Map.Ship.ClanUnits.Sum(u => u.Count));
                // A zero bunker weight shows the units were moved onto the ship rather than
                // copied.
                Assert.Equal(0, Share.City.Weapons.ClanUnits.Weight);
            }
        }

        [Fact]
        public void APathDrawnToTheTreasureSailsOnStartAndImmediateBringsTheTreasureAboard()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = OpenSeaWithArchers(world);
                var map = Share.User.Pve.Map;

                // The route ends on the treasure cell, so reaching the end of the voyage is what
                // picks the treasure up.
                Sail(world, scene, new Vector(0, 1), new Vector(1, 1), new Vector(2, 1), PlainConfig.PveTreasure);

                Assert.True(map.Path.Sailing);
                Assert.Equal(PlainConfig.PveTreasure, map.Path.Points.Last());
                // Immediate completes the voyage without running frames, so position and hold can
                // be checked right after it.
                scene.Layer.OnClickButtonImmediate();
                Assert.Equal(PlainConfig.PveTreasure, map.Path.Position);
                Assert.Equal(100, map.Ship.Hold.Gold.Value);
            }
        }

        [Fact]
        public void AnExploredCellsTapRevealsItAndStopEndsAVoyageWhereTheShipIs()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = OpenSeaWithArchers(world);
                var map = Share.User.Pve.Map;

                // Sailing to (1, 2) and finishing at once leaves at least one explored cell, which
                // gives the explore icon something to reveal.
                Sail(world, scene, new Vector(0, 1), new Vector(1, 1), new Vector(1, 2));
                scene.Layer.OnClickButtonImmediate();
                // The cell is read before its icon is tapped, so the assertion checks that this
                // same cell is now revealed.
                var explored = map.ExploredSet.First();
                world.RunUntil(() => Object.FindObjectOfType<PveIconExploreCell>() != null);
                Object.FindObjectOfType<PveIconExploreCell>().OnClickButton();
                Assert.True(map.Revealed(explored));

                // The new route starts on the ship's own cell. No picker appears here because
                // troops are already aboard from the first voyage.
                Touch(scene, map.Path.Position, TouchPhase.Began);
                Touch(scene, new Vector(1, 1), TouchPhase.Moved);
                Touch(scene, new Vector(1, 1), TouchPhase.Ended);
                scene.Layer.OnClickButtonStart();
                Assert.True(map.Path.Sailing);
                // Stop asks for confirmation in a message box, and its action confirms. No frames
                // run between Start and Stop, so the ship should still be on (1, 2).
                scene.Layer.OnClickButtonStop();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                Assert.Equal(PveStatus.Idle, map.Path.Status);
                Assert.Equal(new Vector(1, 2), map.Path.Position);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TappingARemoteTreasureBringsItAboardWhereverTheShipIs()
        {
            using (var world = ScreenWorld.Home())
            {
                OpenSea(world);
                var map = Share.User.Pve.Map;

                // Only one active icon whose name starts with PveCollectTreasure is expected;
                // Single fails the test if there are none or several.
                Object.FindObjectsOfType<PveIcon>().Single(i => i.gameObject.activeInHierarchy && i.name.StartsWith("PveCollectTreasure")).OnClickButton();

                Assert.Equal(50, map.Ship.Hold.Gold.Value);
                // The treasure's cell content is cleared, so the same treasure can't be collected
                // twice.
                Assert.Null(map[PlainConfig.PveRemoteTreasure].Content);
            }
        }

        [Fact]
        public void TheWrecksTipStartsWorkOnlyWithTheShipBesideIt()
        {
            using (var world = ScreenWorld.Home())
            {
                var scene = OpenSeaWithArchers(world);
                var map = Share.User.Pve.Map;

                // The first tap is made while the ship is away from the wrecks, and Idle shows the
                // tip's button did not start work.
                Object.FindObjectOfType<PveIconWork>().OnClickButton();
                Object.FindObjectOfType<PveWorkInfoLayer>().OnButton();
                Assert.Equal(PveStatus.Idle, map.Path.Status);

                // The route ends at (2, 1), beside the wrecks, after which the same button starts
                // work.
                Sail(world, scene, new Vector(0, 1), new Vector(1, 1), new Vector(2, 1));
                scene.Layer.OnClickButtonImmediate();
                Object.FindObjectOfType<PveIconWork>().OnClickButton();
                Object.FindObjectOfType<PveWorkInfoLayer>().OnButton();
                Assert.Equal(PveStatus.Work, map.Path.Status);
            }
        }

        [Fact]
        public void TheWrecksTipKeepsItsRouteButtonAfterItStarts()
        {
            using (var world = ScreenWorld.Home())
            {
                OpenSeaWithArchers(world);
                Object.FindObjectOfType<PveIconWork>().OnClickButton();
                // Two frames let the tip opened by the first tap finish starting before the icon
                // is tapped again.
                world.Frames(2);
                Object.FindObjectOfType<PveIconWork>().OnClickButton();

                // the ship is far from the wrecks: the tip offers the route there
                var tip = Object.FindObjectOfType<PveWorkInfoLayer>();
                Assert.True(tip.RouteButton != null && tip.RouteButton.activeSelf);
                Assert.False(tip.Error.gameObject.activeSelf);
            }
        }

        [Fact]
        public void AFullHoldKeepsTheShipHomeAndTheMessagesButtonUnloadsItIntoTheCity()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Archer], 1, 5);
                // The hold is filled before the sea opens, so the ship already starts the voyage
                // full.
                world.Client.Debug.LoadHold(ResourceId.Gold, 1000);
                world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
                var scene = OpenSea(world);
                var map = Share.User.Pve.Map;
                // The city's gold is read before unloading, so the check is exactly 1000 more than
                // this value.
                var gold = Share.City.Resources.Value[ResourceId.Gold];

                // Sail still goes through the picker, but the full hold keeps the status Idle and
                // brings up the message box.
                Sail(world, scene, new Vector(0, 1));
                Assert.Equal(PveStatus.Idle, map.Path.Status);
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();

                Assert.Equal(0, map.Ship.Hold.Total);
                Assert.Equal(gold + 1000, Share.City.Resources.Value[ResourceId.Gold]);
            }
        }

        [Fact]
        public void TheSeaPlaysACompletedQuestsEndDialogueUntilItsClick()
        {
            using (var world = ScreenWorld.Home())
            {
                // Building the barracks completes the barracks quest, whose end dialogue the sea
                // plays when it opens.
                world.Built<ProducerBuilding>(PlainConfig.Barracks);
                Share.PrimaryScenes.ShowPveScene(true);
                var dialog = Share.PrimaryScenes.QuestDialog;
                // After the tutorial's line on the sea, tapped through.
                world.RunUntil(() =>
                {
                    // Any other dialogue, such as the tutorial's line, is clicked away, and the
                    // loop stops once the barracks quest's dialogue is the active one.
                    if (dialog.Active && dialog.Quest != PlainConfig.BuildBarracksQuest)
                        dialog.OnClick();
                    return dialog.Active && dialog.Quest == PlainConfig.BuildBarracksQuest;
                });

                Assert.Equal(PlainConfig.BuildBarracksQuest, dialog.Quest);
                Assert.Equal("Well done! Now you can train troops.", Object.FindObjectsOfType<QuestDialogLayerElement>().Single(e => e.gameObject.activeInHierarchy).Text.text);
                // While the dialogue is active the sea is not in edit mode; edit mode returns only
                // after the dialogue closes.
                Assert.False(Share.PveAnimator.EditMode);
                // A fresh dialog takes a click once its first line has stood a moment.
                world.RunUntil(() => { dialog.OnClick(); return !dialog.Active; });
                world.RunUntil(() => Share.PveAnimator.EditMode);
                Assert.True(Share.PveAnimator.EditMode);
            }
        }

        [Fact]
        public void TheQuestPanelsRewardButtonPaysACompletedSeaQuestOnce()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Debug.CompleteQuest(PlainConfig.TreasureQuest);
                // The gem count is read after the quest completes but before any reward, so only
                // the reward is measured.
                var gems = Share.City.Resources.Value[ResourceId.Gems];
                Share.PrimaryScenes.ShowAchievementsScene();
                var panel = Object.FindObjectsOfType<BaseQuestPanel>().Single(p => p.Quest == PlainConfig.TreasureQuest);

                // The second press must not pay again, so the total rises by 3 only once and the
                // quest leaves the collectable list.
                panel.OnReward();
                panel.OnReward();

                Assert.Equal(gems + 3, Share.City.Resources.Value[ResourceId.Gems]);
                Assert.DoesNotContain(PlainConfig.TreasureQuest, Share.Quests.Collectable);
            }
        }

        [Fact]
        public void TheSeaShowsTheArtifactPieceACompletedQuestGaveAndClosesBackToTheMap()
        {
            using (var world = ScreenWorld.Home())
            {
                // The treasure quest's finish action gives the first piece.
                world.Client.Debug.CompleteQuest(PlainConfig.TreasureQuest);
                Share.PrimaryScenes.ShowPveScene(true);
                // After the tutorial's line on the sea, tapped through.
                world.RunUntil(() =>
                {
                    if (Share.PrimaryScenes.QuestDialog.Active)
                        Share.PrimaryScenes.QuestDialog.OnClick();
                    // The loop ends when the artifact scene is on top, whatever dialogues come
                    // before it.
                    return Share.Scenes.TopScene is ArtifactScene;
                });

                Assert.Equal(1, ArtifactScene.ArtifactCollectedPieces);
                // Closing the artifact layer should leave the sea scene on top again.
                Object.FindObjectOfType<ArtifactLayer>().Close();
                Assert.Same(Share.PrimaryScenes.PveScene, Share.Scenes.TopScene);
            }
        }

        [Fact]
        public void AnHqUpgradedToFiveInTheUpgradeWindowLetsTheSettingsRenameAndTheShipsArmyTakeACampaignLevel()
        {
            using (var world = ScreenWorld.Home())
            {
                // The HQ's own storage holds 2000 gold; a gold storage makes room for level 5's 2500.
                world.Built<StorageBuilding>(PlainConfig.GoldStorage);
                var home = Share.PrimaryScenes.HomeScene;
                // Each pass adds 2500 gold, selects the HQ, presses upgrade and confirms it in the
                // building info. It then finishes the build at once, so four passes take the HQ
                // from level 1 to 5.
                for (var level = 2; level <= 5; ++level)
                {
                    world.Client.Debug.AddResource(ResourceId.Gold, 2500);
                    home.SelectHq();
                    var hq = (Building)home.SelectedCityObject;
                    Object.FindObjectOfType<SelectionLayer>().UpgradeButton.Button.onClick.Invoke();
                    Object.FindObjectOfType<BuildingInfoScript>().UpgradeButton.OnClick();
                    // The immediate build needs the building's index in its worker's owner list,
                    // not the building itself.
                    Share.CityService.ImmediateBuild(hq.Worker().Owner.FindIndex(hq));
                }
                Assert.Equal(5, Share.User.HqLevel);

                home.Layer.OnSettings();
                // The rename entry is expected to be visible only once the HQ has reached level 5.
                Assert.True(Object.FindObjectOfType<SettingsLayer>().Rename.activeSelf);
                Object.FindObjectOfType<SettingsLayer>().OnRenameButton();
                var rename = Object.FindObjectOfType<RenameUserLayer>();
                rename.Input.text = "Newton";
                rename.RenameUser();
                Assert.Equal("Newton", Share.User.Name);

                var scene = OpenSeaWithArchers(world);
                Sail(world, scene, new Vector(0, 1), new Vector(1, 1), new Vector(2, 1), PlainConfig.PveTreasure);
                scene.Layer.OnClickButtonImmediate();
                // The campaign icon is found by the PveCampaing name prefix, which becomes
                // reachable after the treasure voyage.
                Object.FindObjectsOfType<PveIcon>().Single(i => i.name.StartsWith("PveCampaing")).OnClickButton();
                world.RunUntil(() => Share.PrimaryScenes.PveScene.InCampaignLayer);
                Object.FindObjectOfType<OPveLevel>().Pressed();
                var army = Share.PrimaryScenes.PveWhatArmyScene.Layer;
                // The ship button is enabled only when the ship carries an army, here the five
                // archers loaded by Sail.
                Assert.True(army.ShipButton.enabled);
                army.OnShipButton();
                var battle = Share.PrimaryScenes.BattleScene;
                world.RunUntil(() => Share.Scenes.TopScene == battle && battle.Battle != null);

                Assert.True(battle.Battle.Pve);
                // The ship's clan archers, which the city has none of.
                Assert.Contains(battle.Battle.Weapons, w => w.DescriptionId == PlainConfig.Archer && w.Count == 5);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void AnIslandWhoseAddedCallbackAsksWhetherLoadingIsDoneIsAddedOnce()
        {
            // This test needs no screen world, only a model user's map.
            var map = Game.Tests.Model.ModelWorld.NewUser(Game.Tests.Model.ModelWorld.MakeConfig()).Pve.Map;
            var prefab = new GameObject("island");
            prefab.AddComponent<PveMapIsland>();
            // The island prefab is registered under the path the config's prefab name resolves to,
            // so the loader can find it.
            UnityEngine.Resources.Register("Pve/island", prefab);
            var config = new GameObject("islands").AddComponent<PveMapIslandPrefabsConfig>();
            config.Islands = new[] { new PveMapIslandPrefabsConfig.PveMapOneIslandPrefabConfig
                { PrefabName = "island", Coords = new[] { new PveMapIsland.PveCell(0, 1, null) } } };
            var loader = new ResourcesLoader();
            var doneAtAdd = new List<bool>();

            // The callback records whether loading had finished each time an island was added.
            config.UpdateIslands(loader, map, island => doneAtAdd.Add(loader.Done));
            loader.Update();

            // Exactly one entry, true, means the island was added once and only after
            // loader.Update finished loading.
            Assert.Equal(new[] { true }, doneAtAdd);
        }

        /// <summary>
        /// The sea map as the home scene's button opens it, once it takes a finger: the taken
        /// quests' events played (their dialogues clicked through), the camera still and the first
        /// two seconds' animation pause over.
        /// </summary>
        internal static PveScene OpenSea(ScreenWorld world)
        {
            Share.PrimaryScenes.ShowPveScene(true);
            var scene = Share.PrimaryScenes.PveScene;
            var dialog = Share.PrimaryScenes.QuestDialog;
            world.RunUntil(() =>
            {
                // Any quest dialogue that appears while waiting is clicked, so its events play and
                // it closes.
                if (dialog.Active)
                    dialog.OnClick();
                return Share.Scenes.TopScene == scene && Share.PveAnimator.EditMode && !Share.Graphics.Camera3D.Moving && Time.time > 2;
            });
            return scene;
        }

        // Archers in the clan bunker for the ship, then the sea map.
        private static PveScene OpenSeaWithArchers(ScreenWorld world)
        {
            // Five archers are added, matching the five the campaign test expects in battle.
            world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Archer], 1, 5);
            world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
            return OpenSea(world);
        }

        /// <summary>
        /// A finger drawn from the ship along the cells, then Start; the ship is short of troops,
        /// so the picker comes first and its OK sets sail.
        /// </summary>
        private static void Sail(ScreenWorld world, PveScene scene, params Vector[] cells)
        {
            // The finger must start on the ship's cell for the drag to draw a route.
            Touch(scene, Share.User.Pve.Map.Path.Position, TouchPhase.Began);
            foreach (var cell in cells)
                Touch(scene, cell, TouchPhase.Moved);
            // The finger lifts on the last cell, so cells must not be empty, or Last throws.
            Touch(scene, cells.Last(), TouchPhase.Ended);
            scene.Layer.OnClickButtonStart();
            // Start opens the troop picker because the ship is short of troops; Max then OK load
            // the bunker and set sail.
            world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.PveArmyPickerScene);
            Share.PrimaryScenes.PveArmyPickerScene.Layer.OnMax();
            Share.PrimaryScenes.PveArmyPickerScene.Layer.OnOk();
        }

        // A finger on a map cell: cells are four units wide on the sea plane.
        private static void Touch(PveScene scene, Vector cell, TouchPhase phase)
        {
            // The cell's centre is scaled to world units, with the map's Y on the world Z axis.
            // For example, cell (1, 2) becomes (1.5, 0, 2.5) × 4 = (6, 0, 10) before projection.
            var at = Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(new Vector3(cell.X + 0.5f, 0, cell.Y + 0.5f) * 4);
            // Each touch is delivered alone as a one-element list carrying its phase.
            scene.OnTouch(new List<Touch> { new Touch { Position = at, Phase = phase } });
        }
    }
}
