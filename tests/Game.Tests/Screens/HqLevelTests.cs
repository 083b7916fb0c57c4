/*
 * HQ level tests built on a helper that raises the HQ one level through the same taps a player
 * makes. They check building while the builder is busy, a city at level 2, the unlocks and
 * crossbow limit at each level, and the observatory's quests at levels 3 and 5. UpgradeHq adds
 * gold, skips six minutes of game time and waits for the home to come back, so tests may call it
 * repeatedly.
 */
using System;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using GameServer;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class HqLevelTests
    {
        // The HQ raised a level as a tap on it, its upgrade button and its window's upgrade button
        // do, its work then done; returns how many buildings the window listed as unlocked.
        private static int UpgradeHq(ScreenWorld world)
        {
            // 3000 gold is added before each upgrade; the tests that go past level 2 build a gold
            // storage first.
            Share.Client.Debug.AddResource(ResourceId.Gold, 3000);
            var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            // Clearing the selection first makes the tap select the HQ.
            home.SelectNone();
            CityScreenTests.Tap(world, Share.City.Buildings.Hq().Position);
            Object.FindObjectOfType<SelectionLayer>().UpgradeButton.Button.onClick.Invoke();
            // The window needs frames to fill its unlock list before it is counted.
            world.Frames(3);
            var info = Object.FindObjectOfType<BuildingInfoScript>();
            var unlocked = info.ScrollArea.content.GetComponentsInChildren<BuildingIconScript>().Length;
            info.UpgradeButton.OnClick();
            // Skipping six minutes lets the upgrade finish before the home is awaited.
            Share.Client.Debug.SkipTime(TimeSpan.FromMinutes(6));
            world.RunUntil(() => Share.Scenes.TopScene == home);
            return unlocked;
        }

        [Fact]
        public void BuildingWhileTheOnlyBuilderIsBusyOffersToFinishItsWorkNowAndDoesIt()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                var count = Share.City.Buildings.Count;
                home.OnBeginBuild(Share.ConfigCity.Building[PlainConfig.GoldStorage]);
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);
                // The storage takes the only builder while it is being built.
                var storage = Share.City.Buildings[count];

                home.OnBeginBuild(Share.ConfigCity.Building[PlainConfig.Cannon]);
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                var box = Object.FindObjectOfType<MessageBoxLayer>();
                Assert.EndsWith("Finish a builder's work now to free him?", box.MessageText.text);
                // The box's action finishes the storage now, and the cannon then starts on the
                // freed builder at the next index.
                box.OnAction();

                Assert.False(storage.UnderConstruction);
                Assert.True(Share.City.Buildings[count + 1].UnderConstruction);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void ACityAtHqLevel2LogsNoException()
        {
            using (var world = ScreenWorld.Home())
            {
                // One upgrade takes the HQ to level 2; the ten frames give the new level's views
                // time to raise any exception.
                UpgradeHq(world);
                world.Frames(10);

                Assert.Equal(2, Share.User.HqLevel);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void EachHqUpgradeListsWhatItUnlocksAndLetsOneMoreCrossbowBeBuilt()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Built<StorageBuilding>(PlainConfig.GoldStorage);
                world.Built<TowerBuilding>(PlainConfig.XBow);
                // One crossbow stands before the loop and each level allows one more, so there are
                // 2 after the upgrade to level 2, rising to 5 at level 5.
                for (var level = 2; level <= 5; ++level)
                {
                    Assert.NotEqual(0, UpgradeHq(world));
                    world.Built<TowerBuilding>(PlainConfig.XBow);
                    Assert.Equal(level, Share.City.Buildings.CountType(Share.ConfigCity.Building[PlainConfig.XBow]));
                }
            }
        }

        [Fact]
        public void TheObservatoryTalksOfTrapsAtHqLevel3AndOfSpellsAtHqLevel5()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                var dialog = Share.PrimaryScenes.QuestDialog;
                world.Built<StorageBuilding>(PlainConfig.GoldStorage);
                UpgradeHq(world);
                UpgradeHq(world);
                // Two upgrades reach level 3, and selecting the observatory then opens its quest
                // dialog.
                home.SelectObservatory();
                Assert.Equal(300120, dialog.Quest);
                Assert.Equal("Robots are scouting the base. Hide traps on their paths.", dialog.GetComponentsInChildren<QuestDialogLayerElement>().Single(e => e.gameObject.activeSelf).Text.text);
                // The dialog is clicked away before going on.
                dialog.OnClick();

                // A trap is built before the next two upgrades to level 5.
                world.Built<TrapBuilding>(PlainConfig.Trap);
                UpgradeHq(world);
                UpgradeHq(world);
                // The selection is cleared so that selecting the observatory opens its dialog
                // again.
                home.SelectNone();
                home.SelectObservatory();
                Assert.Equal(300140, dialog.Quest);
                Assert.True(dialog.Active);
            }
        }
    }
}
