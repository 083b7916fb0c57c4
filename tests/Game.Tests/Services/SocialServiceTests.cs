/*
 * Tests clans, visits, leagues and clan help against a running ScreenWorld server. Each request
 * takes a callback or event that fills a local, and RunUntil waits for it. The visit test reuses
 * BattleServiceTests.Raid only to learn another player's id.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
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
                // Creating the clan charges exactly ClanCost in gold and makes the player its
                // Leader.
                Assert.Equal(gold - (int)client.City.Config.Misc.ClanCost.Value, (int)client.User.City.Resources.Value.Gold);
                IEnumerable<ClanInfo> found = null;
                // The search ignores case, word order and extra spaces: "  fox RED " finds "Red
                // Fox".
                client.Info.FindClans("  fox RED ", null, clans => found = clans);
                world.RunUntil(() => found != null);
                Assert.Equal(client.User.Clan, found.Single().Id);

                ClanReply? joined = null;
                // Clan 999 was never created, so joining it fails with ServerFailure.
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
                // The raid is closed at once, because it is used only to learn the defender's id.
                world.Client.Battle.Close(null);
                User visited = null;

                world.Client.Info.RequestUserProfile(victim, user => visited = user);
                world.RunUntil(() => visited != null);

                Assert.Equal(victim, visited.Id);
                Assert.NotNull(visited.City.Buildings.FindByDescripitionId(PlainConfig.Hq));
                // Once the profile arrives, the info service holds that user.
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

                // Two requests are made in a row, but only the later one, Top, is received. The
                // player must appear in the league shown.
                client.League.RequestMyLeague();
                client.League.RequestTop();
                world.RunUntil(() => received.Count > 0);

                Assert.Equal(new[] { LeagueType.Top }, received);
                Assert.Contains(client.League.League, m => m.Id == client.User.Id);
            }
        }

        [Fact]
        public void AHelpRequestNeedsAClanAShortTextRoomAndTheWaitOrGemsAndAGiftWaitsThreeHoursAfterJoining()
        {
            using (var world = new ScreenWorld())
            {
                var clan = world.Client.Clan;
                var weapons = world.Client.User.City.Weapons;
                // Without a clan, the request is Denied.
                Assert.Equal(ClanReply.Denied, clan.RequestHelp("help", false, null, false));
                clan.Create(new ClanOptions { Name = "Red Fox", Icon = 2 }, r => { });
                world.RunUntil(() => world.Client.User.Clan.Valid);
                // A 51-character text is over the limit, so the reply is TooLong.
                Assert.Equal(ClanReply.TooLong, clan.RequestHelp(new string('a', 51), false, null, false));

                ClanReply? first = null;
                Assert.Equal(ClanReply.Success, clan.RequestHelp("help", false, r => first = r, true));
                world.RunUntil(() => first != null);
                // A second request right after the first is TooEarly when gems are not paid.
                Assert.Equal(ClanReply.TooEarly, clan.RequestHelp("help", false, null, false));
                var gems = (int)world.Client.User.City.Resources.Value.Gems;
                var cost = weapons.ImmediateRequestHelpCost();
                // Paying with gems skips the wait and costs exactly ImmediateRequestHelpCost.
                Assert.Equal(ClanReply.Success, clan.RequestHelp("help", true, null, true));
                Assert.Equal(gems - cost.Value, (int)world.Client.User.City.Resources.Value.Gems);

                world.Client.Debug.AddClanUnits(world.Client.City.Config.Unit[PlainConfig.Melee], 1, 10);
                // Ten added clan units leave no room, so the request gets NoSpace.
                Assert.Equal(ClanReply.NoSpace, clan.RequestHelp("help", true, null, false));

                ClanReply? gift = null;
                // The player joined the clan only just now, inside the three-hour wait, so the
                // gift is answered TooEarly at once.
                clan.TakeGift(1, new GiftsMessageBody(world.Client.User.Clan, 2, 10, new ObjectId[0]), r => gift = r);
                Assert.Equal(ClanReply.TooEarly, gift);
            }
        }
    }
}
