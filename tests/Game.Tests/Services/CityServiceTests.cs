/*
 * Checks city service commands: buying with gems, saving and applying a building layout, and a
 * long run of city and sea changes that must survive a restart. The ClientTests cases read back
 * the exact call the client sent. The ScreenWorld case serializes the player before and after
 * Restart and compares the bytes.
 */
using System;
using System.Linq;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using Game.Tests.Protocol;
using Game.Tests.Screens;
using GameServer;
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

                // Buying 100 gold spends gems at once, before any answer. The call carries the
                // resource and the amount after the request id and the date array.
                Assert.Equal(ChangeCityReply.Success, city.BuyResource(100, ResourceId.Gold, true));
                var buy = net.Call(net._connection.Sent.Count - 1, 16, 13, 563599666u);
                buy.Read7BitEncodedInt();
                buy.ReadArray(r => r.ReadDateTime());
                Assert.Equal(ResourceId.Gold, (ResourceId)buy.Read7BitEncodedInt());
                Assert.Equal(100, buy.Read7BitEncodedInt());
                Assert.True(resources.Value.Gems < gems);

                var sent = net._connection.Sent.Count;
                // With the gems spent, BuyShield is refused locally: nothing more is sent and the
                // shield stays at DateTime.MinValue.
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
                // The layout copies every building's position in building order. Only the mine is
                // then moved, to (30.5, 30.5).
                var layout = new Layout();
                foreach (var building in buildings)
                    layout.Position.Add(building.Position);
                var mine = buildings.First(b => b is MineBuilding).Index;
                layout.Position[mine] = new FVector(30.5f, 30.5f);
                // Layout 0 cannot be applied until it has been saved.
                Assert.Equal(ChangeCityReply.NotAvailable, city.ApplyLayout(0, false));

                city.UpdateLayout(0, layout);
                var update = net.Call(net._connection.Sent.Count - 1, 16, 24, 3911567129u);
                update.Read7BitEncodedInt();
                update.ReadArray(r => r.ReadDateTime());
                Assert.Equal(0, update.Read7BitEncodedInt());
                // Once saved, applying the layout moves the mine in the local city and sends its
                // own call.
                Assert.Equal(ChangeCityReply.Success, city.ApplyLayout(0, true));

                net.Call(net._connection.Sent.Count - 1, 16, 25, 1336875032u);
                Assert.Equal(new FVector(30.5f, 30.5f), buildings[mine].Position);
            }
        }

        [Fact]
        public void AfterARestartThePlayerHasTheCityAndTheSeaItLeft()
        {
            using (var world = ScreenWorld.Home())
            {
                var client = world.Client;
                var city = client.City;
                var config = city.Config;
                var user = client.User;
                Assert.Equal(ChangeCityReply.Success, city.Build(config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true));
                // The last worker is used, taken to be the one the new barracks occupies.
                Assert.Equal(ChangeCityReply.Success, city.ImmediateBuild(user.City.Workers.Count - 1));
                // The new barracks is the last building.
                var barracks = user.City.Buildings.Count - 1;
                Assert.Equal(ChangeCityReply.Success, city.Produce(barracks, config.Unit[PlainConfig.Melee], 3, true));
                Assert.Equal(ChangeCityReply.Success, city.ImmediateComplete(barracks));
                var tree = Enumerable.Range(0, user.City.Obstacles.Count).First(i => user.City.Obstacles[i].DescriptionId == PlainConfig.Tree);
                Assert.Equal(ChangeCityReply.Success, city.RemoveObstacle(tree));
                Assert.Equal(ChangeCityReply.Success, city.Rename("Harbour", true));
                Assert.Equal(ChangeCityReply.Success, city.BuyShield(TimeSpan.FromDays(1), true));
                client.Debug.SpawnGraves(2);
                // Graves are added as obstacles, so RunUntil counts them until both are there.
                world.RunUntil(() => Graves(client.User) == 2);
                client.Debug.SkipTime(TimeSpan.FromMinutes(1));
                // One melee unit is loaded, a two-step path is set, and the sail is finished at
                // once. The sea position should therefore end at the path's last point, (1, 1).
                Assert.Equal(PveReply.Success, client.Pve.LoadUnits(new[] { new Weapon(WeaponType.Unit, PlainConfig.Melee, 1, 2) }, Weapon.EmptyWeapons, false, true));
                Assert.Equal(PveReply.Success, client.Pve.SetPath(new[] { new Vector(0, 1), new Vector(1, 1) }, true));
                Assert.Equal(PveReply.Success, client.Pve.ImmediateSail(false, true));
                // Answers come in order: once this one is, every command before it has been done.
                var done = false;
                client.Info.FindClans("any", null, _ => done = true);
                world.RunUntil(() => done);
                // The serialized user from before the restart. After the restart, the reloaded
                // user must serialize to the same bytes.
                var left = Blocks(client.User);

                world.Restart();

                Assert.Equal(left, Blocks(world.Client.User));
                Assert.Equal(new Vector(1, 1), world.Client.User.Pve.Map.Path.Position);
            }
        }

        /// <summary>
        /// Counts the obstacles whose description id is the grave.
        /// </summary>
        private static int Graves(User user) => Enumerable.Range(0, user.City.Obstacles.Count).Count(i => user.City.Obstacles[i].DescriptionId == PlainConfig.Grave);

        // The city and sea as the project's UserSerialization writes them.
        private static byte[] Blocks(User user)
        {
            var writer = new ByteWriter();
            BlockSerializationUtils.WriteAll(new UserSerialization(LogMaker.Console, new SerializationIo(), true, false), user, writer);
            return writer.MakeData();
        }
    }
}
