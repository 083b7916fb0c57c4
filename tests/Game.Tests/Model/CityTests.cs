using System;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class CityTests
    {
        [Fact]
        public void BuildThenUpgradeTakesGoldAndNeedsHqAndResources()
        {
            var config = ModelWorld.MakeConfig();
            var user = ModelWorld.NewUser(config);
            var barracks = config.Building[PlainConfig.Barracks];
            var gold = user.City.Resources.Value[ResourceId.Gold];

            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, user.Build(barracks, new FVector(30.5f, 30.5f), Rotation.R0, true, out worker));
            Assert.Equal(gold - 200, user.City.Resources.Value[ResourceId.Gold]);
            user.Complete(ModelWorld.Start + TimeSpan.FromMinutes(2));
            var index = user.City.Buildings.IndexOf(user.City.Buildings.FindByDescripitionId(PlainConfig.Barracks));
            Assert.Equal(1, user.City.Buildings[index].Level);

            Assert.NotEqual(ChangeCityReply.Success, user.Upgrade(index, false, out worker));
        }
    }
}
