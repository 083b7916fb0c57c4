/*
 * Tests the client's platform-facing services against ClientTests' scripted connection: linking
 * and switching accounts through Auth, the level editor's upload, save and level change, debug
 * cheats, and device scheduling and bug reports. Each step acts through the client, checks the
 * last sent call with Call, and feeds a reply with Event where one matters. Call always reads the
 * newest sent message, so each check must come right after the action it follows.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Client.Net;
using Common.Geometry;
using Common.Net;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Game.Tests.Protocol;
using GameServer;
using Xunit;

namespace Game.Tests.Services
{
    public class PlatformServiceTests
    {
        [Fact]
        public void ALinkCodeArrivesForTheOtherDeviceAndASwitchEntersAgainAsTheOtherAccount()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var auth = net._client.Auth;
                string code = null;
                // The callback stores the code that the server's link event brings.
                auth.RequestLink((c, expires) => code = c);
                net.Call(net._connection.Sent.Count - 1, 3, 1, 3108305622u);
                // The reply's bytes and expiry arrive as the link event, and the code the client
                // makes from them must pass CheckCode.
                net.Event(3, 1, w => { w.WriteBytesWithLen(new byte[] { 1, 2, 3, 4, 5, 6, 7, 0x11 }); w.WriteDateTime(DateTime.UtcNow); });
                Assert.True(AuthService.CheckCode(code));

                // Extra Google credentials are sent, and only their type is checked.
                auth.ExtraCredentials(new AuthData { Type = UserCredentialsType.Google, Data = Encoding.UTF8.GetBytes("g-1") });
                Assert.Equal(UserCredentialsType.Google, net.Call(net._connection.Sent.Count - 1, 3, 2, 748243293u).ReadAuthData().Type);
                auth.Switch(new ObjectId(88));
                Assert.Equal(new ObjectId(88), net.Call(net._connection.Sent.Count - 1, 3, 3, 2555016689u).ReadObjectId());

                // The server's Switched hands over the other account's token: the next login is it.
                net.Event(3, 3, w => { w.WriteObjectId(new ObjectId(88)); w.WriteBytesWithLen(new byte[] { 4, 4 }); });
                net.Enter();
                var login = new ByteReader(net._connection.Sent[1]);
                login.Read7BitEncodedInt();
                login.ReadUInt8();
                // The login holds a key, which the test server decrypts, followed by data
                // encrypted with that key and the shared iv. The credentials inside must name
                // account 88 with the token from the Switched event.
                var key = net._server.Decrypt(login.ReadBytesWithLen(), true);
                using (var data = Crypt.Decrypt(key, net._iv, new ByteView(login.ReadBytesWithLen())))
                {
                    var credentials = data.ReadAuthData();
                    Assert.Equal(new ObjectId(88), credentials.Id);
                    Assert.Equal(new byte[] { 4, 4 }, credentials.Data);
                }
            }
        }

        [Fact]
        public void TheEditorUploadsALoadedLevelSavesItAndChangesLevelsOnTheServerToo()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var client = net._client;
                // A unique name keeps test runs from sharing a file. The finally block deletes
                // that file from the temp levels folder.
                var name = "level-" + Guid.NewGuid().ToString("N");
                var updated = 0;
                client.UserUpdated += () => updated++;
                try
                {
                    // Loading from JSON uploads the level and raises UserUpdated exactly once.
                    client.Editor.LoadFromJson(Json.Serialize(client.User.City.ToJson(), false), name);
                    net.Call(net._connection.Sent.Count - 1, 21, 5, 1192317459u);
                    Assert.Equal(1, updated);
                    client.Editor.Save();
                    Assert.Contains(name, client.Editor.ListLevels());

                    var mine = client.User.City.Buildings.First(b => b is MineBuilding);
                    // ChangeLevel sets the mine to level 2 and sends the mine's index and the new
                    // level.
                    Assert.Equal(ChangeCityReply.Success, client.Editor.ChangeLevel(mine.Index, 2, true));
                    var call = net.Call(net._connection.Sent.Count - 1, 21, 1, 3874635436u);
                    Assert.Equal(mine.Index, call.Read7BitEncodedInt());
                    Assert.Equal(2, call.Read7BitEncodedInt());
                    // Reloading the saved level puts the mine back at level 1, as it was when
                    // saved.
                    client.Editor.Load(name);
                    Assert.Equal(1, client.User.City.Buildings[mine.Index].Level);
                }
                finally
                {
                    File.Delete(Path.Combine(Path.GetTempPath(), "levels", name + ".json"));
                }
            }
        }

        [Fact]
        public void CheatsChangeThePlayerAtOnceAndTellTheServer()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var client = net._client;
                var gems = (int)client.User.City.Resources.Value.Gems;

                // The cheat changes the local gems at once and sends the resource and the amount.
                client.Debug.AddResource(ResourceId.Gems, 500);
                var add = net.Call(net._connection.Sent.Count - 1, 24, 13, 2282687296u);
                Assert.Equal(ResourceId.Gems, (ResourceId)add.Read7BitEncodedInt());
                Assert.Equal(500, add.Read7BitEncodedInt());
                Assert.Equal(gems + 500, (int)client.User.City.Resources.Value.Gems);

                // Skipped time finishes what was building.
                client.City.Build(client.City.Config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true);
                var barracks = client.User.City.Buildings.FindByDescripitionId(PlainConfig.Barracks);
                Assert.Equal(0, barracks.Level);
                // Skipping two days raises the barracks from level 0 to 1, and the skip is sent as
                // its own call.
                client.Debug.SkipTime(TimeSpan.FromDays(2));
                net.Call(net._connection.Sent.Count - 1, 24, 24, 730923181u);
                Assert.Equal(1, barracks.Level);
            }
        }

        [Fact]
        public void ABuildingsFinishIsScheduledOnTheDeviceAndAServerBugReportIsPassedOn()
        {
            using (var net = new ClientTests())
            {
                net.Enter();
                var client = net._client;
                string bug = null;
                client.BugEx += (message, extra) => bug = message + "/" + extra;

                client.City.Build(client.City.Config.Building[PlainConfig.Barracks], new FVector(30.5f, 30.5f), Rotation.R0, true);
                var barracks = client.User.City.Buildings.FindByDescripitionId(PlainConfig.Barracks);
                // The schedule key is the worker building id shifted up 24 bits, ORed with the
                // building's index. For index 5 this is (id << 24) | 5.
                Assert.Contains((WorkerBuilding.Id << 24) | barracks.Index, net._context.Scheduled);

                // The bug event's two strings reach BugEx as the message and the extra.
                net.Event(7, 2, w => { w.WriteString("desync"); w.WriteString("city"); });
                Assert.Equal("desync/city", bug);
            }
        }
    }
}
