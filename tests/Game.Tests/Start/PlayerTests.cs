using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Common.Nexus;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    public class PlayerTests
    {
        [Fact]
        public void MainBootsConnectsAndReachesTheHomeSceneWithTheCityTheServerSent()
        {
            // A data folder of its own: the client's storage and PlayerPrefs start empty, and no
            // other run holds them.
            var dataPath = Application.persistentDataPath;
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            var keyFile = Path.Combine(Application.persistentDataPath, "gameserver.key");
            var server = new GameServer.Server(keyFile);
            var port = server.Start(0);
            try
            {
                Player.FirstScene.Create("127.0.0.1", port, Player.FirstScene.RootKey(keyFile));
                var watch = Stopwatch.StartNew();
                while (!(Share.UiEngine?.Scenes.TopScene is HomeScene) && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    FrameLoop.Step(1f / 30f);
                    Thread.Sleep(5);
                }
                Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                Assert.Equal(new ObjectId(1), Share.User.Id);
                Assert.Equal(1, Share.User.HqLevel);
            }
            finally
            {
                server.Stop();
                Directory.Delete(Application.persistentDataPath, true);
                Application.persistentDataPath = dataPath;
            }
        }
    }
}
