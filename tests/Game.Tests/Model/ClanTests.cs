/*
 * Checks clan rules on a three-member open clan built by NewClan: ranks and removal, points a
 * member carries, invitations, help requests, gifts, and the war reserve a member fills from their
 * own army.
 */
using System;
using BelriNex.Model.Clan;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Nexus;
using GameServer;
using Xunit;

namespace Game.Tests.Model
{
    public class ClanTests
    {
        /// <summary>
        /// Fixed member ids. Leader is the clan's founder, and Second and Third join as newbies.
        /// </summary>
        private static readonly ObjectId Leader = new ObjectId(1), Second = new ObjectId(2), Third = new ObjectId(3);

        private static Clan NewClan()
        {
            var clan = new Clan(new ClanSerialization(ModelWorld.Log, ModelWorld.Io, false, false));
            // Open is set to true so that members can join without an inviter.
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
            // A newbie can't promote anyone. Once promoted to Elder, Second may remove a newbie
            // but still can't grant ViceLeader. A newbie can't remove an elder.
            Assert.Equal(ClanReply.Denied, clan.ChangeRank(Second, Third, ClanRank.Elder, out old));
            Assert.Equal(ClanReply.Success, clan.ChangeRank(Leader, Second, ClanRank.Elder, out old));
            Assert.Equal(ClanReply.Denied, clan.ChangeRank(Second, Third, ClanRank.ViceLeader, out old));
            Assert.Equal(ClanReply.Denied, clan.RemoveMember(Third, Second));
            Assert.Equal(ClanReply.Success, clan.RemoveMember(Second, Third));

            // When the leader leaves, leadership passes to Second, the elder who remains.
            Assert.Equal(ClanReply.Success, clan.RemoveMember(Leader, Leader));
            Assert.Equal(ClanRank.Leader, clan.Member(Second).Rank);
        }

        [Fact]
        public void ALeavingMemberTakesItsPointsFromTheClan()
        {
            var clan = NewClan();
            var points = clan.Points;
            // A login adds to the clan's points, and removing that member takes exactly those
            // points away again.
            clan.Login(Second, 0);
            Assert.True(clan.Points > points);
            Assert.Equal(ClanReply.Success, clan.RemoveMember(Second, Second));
            Assert.Equal(points, clan.Points);
        }

        [Fact]
        public void ClosedClanNeedsAnInvitingMember()
        {
            var clan = NewClan();
            clan.Options.Open = false;
            // The same join is refused with no inviter and accepted when Second, an existing
            // member, invites.
            Assert.Equal(ClanReply.InvitationRequired, clan.Join(new ObjectId(4), new MemberData(), ObjectId.None).Key);
            Assert.Equal(ClanReply.Success, clan.Join(new ObjectId(4), new MemberData(), Second).Key);
        }

        [Fact]
        public void HelpIsLimitedByItsTotalAndGiftsByReceiver()
        {
            var messages = NewClan().InteractiveMessages;
            // Help request 1 has a total of 5. Second's lock of 3 fits, Third's further 3 would
            // exceed 5, and a lock on request 2, which doesn't exist, is refused.
            messages.AddHelpRequest(1, Leader, 5, 0);
            Assert.Equal(ClanReply.Success, messages.Lock(Second, 1, 3).Value);
            Assert.Equal(ClanReply.NoSpace, messages.Lock(Third, 1, 3).Value);
            Assert.Equal(3, messages.Commit(Second, 1, 3).Used);
            Assert.Equal(ClanReply.NoSuchRequest, messages.Lock(Second, 2, 1).Value);

            messages.AddGift(2, 2, 10);
            int error;
            // Each member takes from gift 2 once. A second take by Second gives null with error
            // -1, Third's take leaves 0, and after that the Leader gets nothing.
            Assert.Equal(10, messages.TakeGift(Second, 2, out error).Gems);
            Assert.Null(messages.TakeGift(Second, 2, out error));
            Assert.Equal(-1, error);
            Assert.Equal(0, messages.TakeGift(Third, 2, out error).Left);
            Assert.Null(messages.TakeGift(Leader, 2, out error));
        }

        [Fact]
        public void TheWarReserveTakesProducedUnitsFromAMemberWithABuiltBunkerUpToItsCapacity()
        {
            var user = ModelWorld.NewUser(ModelWorld.MakeConfig());
            var weapons = user.City.Weapons;
            // With no clan the reserve is unavailable. After joining, there are no melee units to
            // send. With 11 units it is still unavailable until the clan bunker has been upgraded.
            Assert.Equal(ChangeCityReply.NotAvailable, user.SendToReserve(PlainConfig.Melee, false, true));
            user.ChangeClan(new ObjectId(5), ClanRank.Leader, DateTime.MinValue);
            Assert.Equal(ChangeCityReply.NothingToCollect, user.SendToReserve(PlainConfig.Melee, false, true));
            weapons.Change(WeaponType.Unit, PlainConfig.Melee, 11);
            Assert.Equal(ChangeCityReply.NotAvailable, user.SendToReserve(PlainConfig.Melee, false, true));

            user.City.Resources.Add(ResourceId.Gold, 1000, ResourceChangeReason.Admin);
            WorkerBuilding worker;
            Assert.Equal(ChangeCityReply.Success, user.Upgrade(user.City.Buildings.IndexOf(user.City.Buildings.ClanBunker()), true, out worker));
            user.Complete(user.Now + TimeSpan.FromHours(1));
            // The built bunker holds 10 units, so the eleventh send fails with InvalidCount and
            // one melee unit stays in the army.
            for (var i = 0; i < 10; i++)
                Assert.Equal(ChangeCityReply.Success, user.SendToReserve(PlainConfig.Melee, false, true));
            Assert.Equal(ChangeCityReply.InvalidCount, user.SendToReserve(PlainConfig.Melee, false, true));
            Assert.Equal(10, weapons.SentToClanReserve);
            Assert.Equal(1, weapons[WeaponType.Unit].CountProduced(PlainConfig.Melee));
        }
    }
}
