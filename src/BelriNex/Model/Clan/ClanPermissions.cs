/*
 * Extension methods that decide whether a member of a given ClanRank may invite, change or assign
 * ranks, remove another member, or send clan mail. Leaders may assign any rank; vice leaders may
 * assign only ranks other than Leader and ViceLeader.
 */
namespace BelriNex.Model.Clan
{
    public static class ClanPermissions
    {
        public static bool CanInvite(this ClanRank rank)
        {
            return rank != ClanRank.Newbie;
        }
        public static bool CanChangeRank(this ClanRank rank, ClanRank victimRank)
        {
            if (victimRank == ClanRank.Leader)
                return false;
            return rank == ClanRank.Leader || (rank == ClanRank.ViceLeader && victimRank != ClanRank.ViceLeader);
        }
        public static bool CanAssignRank(this ClanRank rank, ClanRank newRank)
        {
            if (rank == ClanRank.Leader)
                return true;
            if (newRank == ClanRank.Leader || newRank == ClanRank.ViceLeader)
                return false;
            return rank == ClanRank.ViceLeader;
        }
        public static bool CanRemove(this ClanRank rank, ClanRank victimRank)
        {
            // Compares the raw enum values, so removal is allowed only when the actor's value is
            // strictly lower than the victim's, and two members of equal rank cannot remove each
            // other.
            return rank < victimRank;
        }
        public static bool CanSendMail(this ClanRank rank)
        {
            return rank == ClanRank.Leader || rank == ClanRank.ViceLeader;
        }
    }
}
