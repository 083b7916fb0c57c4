using System.Linq;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class HomeScreenTests
    {
        [Fact]
        public void TheBuildButtonBuildsTheShopsChoiceWhereItWasPlaced()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                var barracks = Share.ConfigCity.Building[PlainConfig.Barracks];
                var count = Share.City.Buildings.Count;

                home.OnBeginBuild(barracks);
                var cell = home.SelectedObjectPosition;
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);

                var built = Share.City.Buildings[count];
                Assert.Same(barracks, built.Description);
                Assert.Equal(cell, built.Position);
                Assert.Same(built, home.SelectedCityObject);
            }
        }
    }
}
