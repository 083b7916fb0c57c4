/*
 * Checks what keeps a session going: lag measured from acknowledged commands, a disconnect and
 * re-entry that keep the same player and city, unread clan chat that survives re-entry, and a long
 * app pause that drops and restores the session. Every test runs in a ScreenWorld and waits for
 * events with RunUntil.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Types;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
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
                // No command has been answered yet, so no lag is above zero.
                Assert.False(client.Ping.IsLagAbove(TimeSpan.Zero));
                client.City.Build(client.City.Config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true);
                // The answer to the build gives a measured lag above zero but below ten seconds.
                world.RunUntil(() => client.Ping.IsLagAbove(TimeSpan.Zero));
                Assert.False(client.Ping.IsLagAbove(TimeSpan.FromSeconds(10)));

                var id = client.User.Id;
                var disconnected = false;
                client.Disconnected += () => disconnected = true;
                client.Disconnect();
                // Disconnected is raised during the call itself, not later.
                Assert.True(disconnected);
                Assert.False(client.SessionActive);

                var entered = false;
                client.Entered += () => entered = true;
                client.Enter();
                world.RunUntil(() => entered);
                Assert.True(client.SessionActiveAndReady);
                // The same player id and the barracks built earlier show that re-entry returned
                // the same account and city.
                Assert.Equal(id, client.User.Id);
                Assert.NotNull(client.User.City.Buildings.FindByDescripitionId(PlainConfig.Barracks));
            }
        }
    

        [Fact]
        public void AClanLineLeftUnreadAfterCreatingTheClanStaysUnreadAfterTheNextEnter()
        {
            using (var world = ScreenWorld.Home())
            {
                var client = world.Client;
                SocialScreenTests.ClanWithMate(world);
                // ClanWithMate leaves exactly one unread line in the clan chat.
                world.RunUntil(() => client.Clan.Chat.Unread == 1);

                client.Disconnect();
                var entered = false;
                client.Entered += () => entered = true;
                client.Enter();
                world.RunUntil(() => entered);
                // The extra frames give any read-marking time to happen before the count is
                // checked.
                world.Frames(20);
                Assert.Equal(1, client.Clan.Chat.Unread);
            }
        }

        [Fact]
        public void APauseOverTwentySecondsDropsTheSessionAndTheResumeEntersAgainOnTheHomeScene()
        {
            using (var world = ScreenWorld.Home())
            {
                var main = UnityEngine.Object.FindObjectOfType<Main>();
                var entered = 0;
                world.Client.Entered += () => entered++;
                // Pausing stores _pauseTime. Since the field is private, reflection then pushes it
                // back, so the resume sees more than twenty seconds passed.
                main.OnApplicationPause(true);
                // The pause began 21 s ago.
                typeof(Main).GetField("_pauseTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(main, DateTime.UtcNow - TimeSpan.FromSeconds(21));

                main.OnApplicationPause(false);
                // Resuming drops the session at once. Re-entry and the return to HomeScene follow
                // later.
                Assert.False(world.Client.SessionActive);
                world.RunUntil(() => entered > 0 && Share.Scenes.TopScene is HomeScene);

                // Exactly one re-entry took place.
                Assert.Equal(1, entered);
                Assert.True(world.Client.SessionActiveAndReady);
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            }
        }
}
}
