/*
 * Opens a camp upgrade while the gold mine's upgrade holds the builder. It then checks that the
 * message box left open rewrites its shortfall as the gold changes. Last, it checks that the camp
 * upgrade starts exactly once, and the box closes, when skipped time frees the builder.
 */
using System;
using BelriNex.Model.Types;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using GameServer;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests.Screens
{
    public class BusyBoxTests
    {
        [Fact]
        public void TheUpgradeBoxLeftOpenWhileTheOnlyBuilderIsBusySaysWhatGoldIsShortAndUpgradesOnceWhenItIsFree()
        {
            using (var world = ScreenWorld.Home())
            {
                var mine = Share.City.Buildings.FindByDescripitionId(PlainConfig.GoldMine);
                var camp = Share.City.Buildings.FindByDescripitionId(PlainConfig.Camp);
                // Starting the mine's upgrade takes the builder, so the camp's upgrade below
                // cannot start at once.
                Share.CityService.Upgrade(mine.Index);
                Share.Client.Debug.AddResource(ResourceId.Gold, 300 - (int)Share.City.Resources.Value.Gold);
                CityScreenTests.Tap(world, camp.Position);
                Object.FindObjectOfType<SelectionLayer>().UpgradeButton.Button.onClick.Invoke();
                Object.FindObjectOfType<BuildingInfoScript>().UpgradeButton.OnClick();
                var box = Object.FindObjectOfType<MessageBoxLayer>();

                // Gold drops to 50, and the shortfall of 150 checked below means the camp upgrade
                // costs 200.
                Share.Client.Debug.AddResource(ResourceId.Gold, -250);
                world.Frames(30);
                Assert.EndsWith("You need 150 more gold. Buy it and finish a builder's work now to free him?", box.MessageText.text);
                Share.Client.Debug.AddResource(ResourceId.Gold, 250);
                world.Frames(30);
                Assert.Equal(300, (int)Share.City.Resources.Value.Gold);

                Share.Client.Debug.SkipTime(TimeSpan.FromDays(1));
                world.Frames(30);
                Assert.True(camp.UnderConstruction);
                // 300 less the 200 price leaves 100, so the gold was taken one time only.
                Assert.Equal(100, (int)Share.City.Resources.Value.Gold);
                Assert.False(box.Active);
            }
        }
    }
}
