using BelriNex.Model.Clan;
using Common.Nexus;
using Xunit;

namespace Game.Tests.Model
{
    public class ClanTests
    {
        private static readonly ObjectId Leader = new ObjectId(1), Second = new ObjectId(2), Third = new ObjectId(3);

        private static Clan NewClan()
        {
            var clan = new Clan(new ClanSerialization(ModelWorld.Log, ModelWorld.Io, false, false));
            clan.Init(new ClanData { Leader = Leader, LeaderData = new MemberData { Rating = 100 }, Options = new ClanOptions { Name = "crew", Open = true } });
            Assert.Equal(ClanReply.Success, clan.Join(Second, new MemberData(), ObjectId.None).Key);
            Assert.Equal(ClanReply.Success, clan.Join(Third, new MemberData(), ObjectId.None).Key);
            return clan;
        }

        [Fact]
        public void RanksDecideWhoMayPromoteAndRemove()
        {
            var clan = NewClan();
            ClanRank old;
            Assert.Equal(ClanRank.Newbie, clan.Member(Second).Rank);
            Assert.Equal(ClanReply.Denied, clan.ChangeRank(Second, Third, ClanRank.Elder, out old));
            Assert.Equal(ClanReply.Success, clan.ChangeRank(Leader, Second, ClanRank.Elder, out old));
            Assert.Equal(ClanReply.Denied, clan.ChangeRank(Second, Third, ClanRank.ViceLeader, out old));
            Assert.Equal(ClanReply.Denied, clan.RemoveMember(Third, Second));
            Assert.Equal(ClanReply.Success, clan.RemoveMember(Second, Third));

            Assert.Equal(ClanReply.Success, clan.RemoveMember(Leader, Leader));
            Assert.Equal(ClanRank.Leader, clan.Member(Second).Rank);
        }

        [Fact]
        public void ClosedClanNeedsAnInvitingMember()
        {
            var clan = NewClan();
            clan.Options.Open = false;
            Assert.Equal(ClanReply.InvitationRequired, clan.Join(new ObjectId(4), new MemberData(), ObjectId.None).Key);
            Assert.Equal(ClanReply.Success, clan.Join(new ObjectId(4), new MemberData(), Second).Key);
        }

        [Fact]
        public void HelpIsLimitedByItsTotalAndGiftsByReceiver()
        {
            var messages = NewClan().InteractiveMessages;
            messages.AddHelpRequest(1, Leader, 5, 0);
            Assert.Equal(ClanReply.Success, messages.Lock(Second, 1, 3).Value);
            Assert.Equal(ClanReply.NoSpace, messages.Lock(Third, 1, 3).Value);
            Assert.Equal(3, messages.Commit(Second, 1, 3).Used);
            Assert.Equal(ClanReply.NoSuchRequest, messages.Lock(Second, 2, 1).Value);

            messages.AddGift(2, 2, 10);
            int error;
            Assert.Equal(10, messages.TakeGift(Second, 2, out error).Gems);
            Assert.Null(messages.TakeGift(Second, 2, out error));
            Assert.Equal(-1, error);
            Assert.Equal(0, messages.TakeGift(Third, 2, out error).Left);
            Assert.Null(messages.TakeGift(Leader, 2, out error));
        }
    }
}
