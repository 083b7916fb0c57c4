using System;
using System.Linq;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using Game.Tests.Protocol;
using Xunit;

namespace Game.Tests.Services
{
    public class CityServiceTests
    {
        [Fact]
        public void GemsBuyResourcesThenAShieldIsRefusedOnceTheyRunShort()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var city = net._client.City;
                var resources = net._client.User.City.Resources;
                int gems = resources.Value.Gems;

                Assert.Equal(ChangeCityReply.Success, city.BuyResource(100, ResourceId.Gold, true));
                var buy = net.Call(net._connection.Sent.Count - 1, 16, 13, 563599666u);
                buy.Read7BitEncodedInt();
                buy.ReadArray(r => r.ReadDateTime());
                Assert.Equal(ResourceId.Gold, (ResourceId)buy.Read7BitEncodedInt());
                Assert.Equal(100, buy.Read7BitEncodedInt());
                Assert.True(resources.Value.Gems < gems);

                var sent = net._connection.Sent.Count;
                Assert.Equal(ChangeCityReply.NoResources, city.BuyShield(TimeSpan.FromDays(1), true));
                Assert.Equal(sent, net._connection.Sent.Count);
                Assert.Equal(DateTime.MinValue, net._client.User.Shield);
            }
        }

        [Fact]
        public void ASavedLayoutIsSentAndAppliedToTheBuildings()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var city = net._client.City;
                var buildings = net._client.User.City.Buildings;
                var layout = new Layout();
                foreach (var building in buildings)
                    layout.Position.Add(building.Position);
                var mine = buildings.First(b => b is MineBuilding).Index;
                layout.Position[mine] = new FVector(30.5f, 30.5f);
                Assert.Equal(ChangeCityReply.NotAvailable, city.ApplyLayout(0, false));

                city.UpdateLayout(0, layout);
                var update = net.Call(net._connection.Sent.Count - 1, 16, 24, 3911567129u);
                update.Read7BitEncodedInt();
                update.ReadArray(r => r.ReadDateTime());
                Assert.Equal(0, update.Read7BitEncodedInt());
                Assert.Equal(ChangeCityReply.Success, city.ApplyLayout(0, true));

                net.Call(net._connection.Sent.Count - 1, 16, 25, 1336875032u);
                Assert.Equal(new FVector(30.5f, 30.5f), buildings[mine].Position);
            }
        }
    }
}
