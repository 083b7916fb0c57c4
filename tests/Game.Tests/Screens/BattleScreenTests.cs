using BelriNex.Model.User;
using BelriNex.Unity.Game;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class BattleScreenTests
    {
        [Fact]
        public void ATapOnTheFoundBaseLandsAUnitAndTheSceneTicksTheFight()
        {
            using (var world = ScreenWorld.Home())
            {
                var barracks = world.Built<ProducerBuilding>(PlainConfig.Barracks);
                Share.CityService.Produce(barracks.Index, Share.ConfigCity.Unit[PlainConfig.Melee], 3, true);
                Share.CityService.ImmediateComplete(barracks.Index);
                var scene = Share.PrimaryScenes.BattleScene;
                scene.FindEnemy();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                // The scene takes taps a moment after it is ready; until then a tap moves the camera.
                world.RunUntil(() =>
                {
                    world.Tap(new Vector2(5, 5));
                    return Share.Client.Battle.Fighting;
                });
                world.RunUntil(() => scene.Battle.CurrentTick > 10);

                Assert.True(Share.Client.Battle.Fighting);
                Assert.Equal(2, scene.Battle.Weapons[0].Count);
                Assert.InRange(scene.Battle.CurrentTick, 11, scene.Battle.TotalTicks - 1);
            }
        }
    }
}
