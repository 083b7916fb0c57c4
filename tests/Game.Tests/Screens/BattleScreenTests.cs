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
                var barracks = world.Barracks();
                Share.CityService.Produce(barracks.Index, Share.ConfigCity.Unit[PlainConfig.Melee], 3, true);
                Share.CityService.ImmediateComplete(barracks.Index);
                var scene = Share.PrimaryScenes.BattleScene;
                scene.FindEnemy();
                world.RunUntil(() => Share.Scenes.TopScene == scene && scene.Battle != null);
                world.Frames(30);

                world.Tap(new Vector2(5, 5));
                world.RunUntil(() => scene.Battle.CurrentTick > 10);

                Assert.True(Share.Client.Battle.Fighting);
                Assert.Equal(2, scene.Battle.Weapons[0].Count);
                Assert.InRange(scene.Battle.CurrentTick, 11, scene.Battle.TotalTicks - 1);
            }
        }
    }
}
