/*
 * Holds one member's record and derives that member's activity points. Points are the donation
 * total plus, when any login falls in the last eight days, 20 plus one per recorded login. The
 * login history keeps at most ten entries, at most one per hour. Points and Login both prune old
 * entries first, so Points(now) drops as time passes even without other changes.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Clan
{
    public class ClanMember
    {
        public global::Common.Nexus.ObjectId User;
        public ClanRank Rank;
        public int Level;
        public int Rating;
        public int HqLevel;
        public DateTime JoinTime;
        public int Donated;
        public int Received;

        public Deque<DateTime> Logins = new Deque<DateTime>();

        public ClanMember(global::Common.Nexus.ObjectId user, ClanRank rank, MemberData data, DateTime joinTime)
        {
            User = user;
            Rank = rank;
            Level = data.Level;
            Rating = data.Rating;
            HqLevel = data.HqLevel;
            JoinTime = joinTime;
        }

        /// <summary>
        /// Example: Donated 15 with 3 logins in the window gives 15 + 20 + 3 = 38; with no recent
        /// logins it gives 15. Logins add at most 30.
        /// </summary>
        public int Points(DateTime now)
        {
            CleanLogins(now);
            var points = Donated;
            if (Logins.Count != 0)
            { 
                points += 20 + Logins.Count;
            }
            return points;
        }

        public override string ToString()
        {
            return "{" +
                   "User: " + User +
                   ", Rank: " + Rank +
                   ", Level: " + Level +
                   ", Rating: " + Rating +
                   ", Hq: " + HqLevel +
                   ", JoinTime: " + JoinTime +
                   ", Donated: " + Donated +
                   ", Received: " + Received +
                   "}";
        }

        /// <summary>
        /// Trims down to 9 entries before the hour check. A new entry is appended only if the
        /// newest is more than an hour old, so the history never exceeds 10.
        /// </summary>
        public void Login(DateTime now)
        {
            CleanLogins(now);
            while (Logins.Count >= 10)
            {
                Logins.RemoveFromFront();
            }
            if (Logins.Count == 0 || Logins.Back() + TimeSpan.FromHours(1) < now)
            {
                Logins.AddToBack(now);
            }
        }

        /// <summary>
        /// Drops entries older than eight days and also enforces the cap of 10, for histories that
        /// were loaded longer than that.
        /// </summary>
        public void CleanLogins(DateTime now)
        {
            var min = now - TimeSpan.FromDays(8);
            while (Logins.Count > 10 || (Logins.Count > 0 && Logins[0] < min))
            {
                Logins.RemoveFromFront();
            }
        }
    }
}
