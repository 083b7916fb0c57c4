using System.Collections.Generic;
using System.Linq;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using Common.Nexus;
using Game.Tests.Screens;
using GameServer;
using Xunit;

namespace Game.Tests.Services
{
    public class SocialServiceTests
    {
        [Fact]
        public void AClanCreatedIsPaidForJoinedAndFoundByItsWordsWhileAnUnknownOneCannotBeJoined()
        {
            using (var world = new ScreenWorld())
            {
                var client = world.Client;
                var gold = (int)client.User.City.Resources.Value.Gold;
                ClanReply? created = null;

                client.Clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => created = r);
                world.RunUntil(() => client.User.Clan.Valid);

                Assert.Equal(ClanReply.Success, created);
                Assert.Equal(ClanRank.Leader, client.User.ClanRank);
                Assert.Equal(gold - (int)client.City.Config.Misc.ClanCost.Value, (int)client.User.City.Resources.Value.Gold);
                IEnumerable<ClanInfo> found = null;
                client.Info.FindClans("  fox RED ", null, clans => found = clans);
                world.RunUntil(() => found != null);
                Assert.Equal(client.User.Clan, found.Single().Id);

                ClanReply? joined = null;
                client.Clan.Join(new ObjectId(999), 0, r => joined = r);
                world.RunUntil(() => joined != null);
                Assert.Equal(ClanReply.ServerFailure, joined);
            }
        }

        [Fact]
        public void AVisitBringsTheOtherPlayersWholeCity()
        {
            using (var world = new ScreenWorld())
            {
                var victim = BattleServiceTests.Raid(world).Defender.Id;
                world.Client.Battle.Close(null);
                User visited = null;

                world.Client.Info.RequestUserProfile(victim, user => visited = user);
                world.RunUntil(() => visited != null);

                Assert.Equal(victim, visited.Id);
                Assert.NotNull(visited.City.Buildings.FindByDescripitionId(PlainConfig.Hq));
                Assert.True(world.Client.Info.User.Has(victim, false));
            }
        }

        [Fact]
        public void OnlyTheLatestLeagueAskedForIsShownWithThePlayerInIt()
        {
            using (var world = new ScreenWorld())
            {
                var client = world.Client;
                var received = new List<LeagueType>();
                client.League.LeagueReceived += (type, id, league) => received.Add(type);

                client.League.RequestMyLeague();
                client.League.RequestTop();
                world.RunUntil(() => received.Count > 0);

                Assert.Equal(new[] { LeagueType.Top }, received);
                Assert.Contains(client.League.League, m => m.Id == client.User.Id);
            }
        }
    }
}
