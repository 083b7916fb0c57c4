using BelriNex.Unity.Game;
using Common.Net;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class SystemScreenTests
    {
        private class Host : MonoBehaviour { }

        [Fact]
        public void AdminCredentialsEnterAsThePlayerTheyName()
        {
            using (var world = ScreenWorld.Home())
            {
                var other = world.Another();

                // As Main's admin mode sets them before it enters.
                world.Client.AuthData = AuthData.CreateAdmin("admin", "secret", other.User.Id);
                world.Client.Enter();
                world.RunUntil(() => world.Client.User.Id == other.User.Id);

                Assert.Equal(other.User.Id, world.Client.User.Id);
            }
        }

        [Fact]
        public void ALoggedErrorIsKeptForTheNextReportOnceAndWithinTheLimit()
        {
            using (new ScreenWorld())
            {
                var report = new Bugreport(new GameObject("Main").AddComponent<Host>(), 2);
                try
                {
                    report.CompleteInit();
                    Assert.False(report.SendErrorReport());

                    Debug.LogError("boom");
                    Assert.True(report.HasErrorInLog);
                    Assert.True(report.SendErrorReport());
                    Assert.False(report.HasErrorInLog);

                    // The same text again is not a new error; a second one uses up the limit.
                    Debug.LogError("boom");
                    Assert.False(report.HasErrorInLog);
                    Debug.LogError("crash");
                    Debug.LogError("third");
                    Assert.True(report.SendErrorReport());
                    Debug.LogError("fourth");
                    Assert.False(report.HasErrorInLog);
                }
                finally
                {
                    report.LogMessageReceive = false;
                }
            }
        }
    }
}
