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
                var storage = Share.City.Buildings[count];

                home.OnBeginBuild(Share.ConfigCity.Building[PlainConfig.Cannon]);
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                var box = Object.FindObjectOfType<MessageBoxLayer>();
                Assert.EndsWith("Finish a builder's work now to free him?", box.MessageText.text);
                box.OnAction();

                Assert.False(storage.UnderConstruction);
                Assert.True(Share.City.Buildings[count + 1].UnderConstruction);
                Assert.Empty(world.Exceptions);
            }
        }
    }
}
