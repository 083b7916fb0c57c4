using System.Linq;
using BelriNex.Unity.Game;
using GameServer;
using Xunit;

namespace Game.Tests.Screens
{
    public class PveScreenTests
    {
        [Fact]
        public void ThePickersMaxAndOkLoadTheClanTroopsOntoTheShip()
        {
            using (var world = ScreenWorld.Home())
            {
                world.Client.Debug.AddClanUnits(Share.ConfigCity.Unit[PlainConfig.Melee], 1, 3);
                world.RunUntil(() => Share.City.Weapons.ClanUnits.Weight > 0);
                var done = false;
                Share.PrimaryScenes.ShowPveArmyPickerScene(() => done = true);
                world.RunUntil(() => Share.Scenes.TopScene == Share.PrimaryScenes.PveArmyPickerScene);
                var picker = Share.PrimaryScenes.PveArmyPickerScene.Layer;

                picker.OnMax();
                picker.OnOk();

                Assert.True(done);
                Assert.Equal(3, Share.User.Pve.Map.Ship.ClanUnits.Sum(u => u.Count));
                Assert.Equal(0, Share.City.Weapons.ClanUnits.Weight);
            }
        }
    }
}
