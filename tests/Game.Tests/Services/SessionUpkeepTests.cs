using System;
using Common.Geometry;
using BelriNex.Model.Types;
using Game.Tests.Screens;
using GameServer;
using Xunit;

namespace Game.Tests.Services
{
    public class SessionUpkeepTests
    {
        [Fact]
        public void AnAcknowledgedCommandMeasuresTheLagAndAfterADisconnectTheNextEnterComesBack()
        {
            using (var world = new ScreenWorld())
            {
                var client = world.Client;
                Assert.False(client.Ping.IsLagAbove(TimeSpan.Zero));
                client.City.Build(client.City.Config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true);
                world.RunUntil(() => client.Ping.IsLagAbove(TimeSpan.Zero));
                Assert.False(client.Ping.IsLagAbove(TimeSpan.FromSeconds(10)));

                var id = client.User.Id;
                var disconnected = false;
                client.Disconnected += () => disconnected = true;
                client.Disconnect();
                Assert.True(disconnected);
                Assert.False(client.SessionActive);

                var entered = false;
                client.Entered += () => entered = true;
                client.Enter();
                world.RunUntil(() => entered);
                Assert.True(client.SessionActiveAndReady);
                Assert.Equal(id, client.User.Id);
                Assert.NotNull(client.User.City.Buildings.FindByDescripitionId(PlainConfig.Barracks));
            }
        }
    }
}
