/*
 * Clan help request message recording how much of the requested total is used and what each user
 * donated, as UserDonations pairs.
 */
using Common.Nexus;

namespace BelriNex.Model.Messages
{
    public class RequestHelpMessageBody : ClanMessageBody
    {
        public int Used;
        public int Total;
        public UserDonations[] Donated;

        public RequestHelpMessageBody(ObjectId clan, int used, int total, UserDonations[] donated)
            : base(clan)
        {
            Used = used;
            Total = total;
            Donated = donated;
        }

        /// <summary>
        /// Returns the count from the first entry for that user, or 0 when the user is absent or
        /// Donated is null.
        /// </summary>
        public int CountDonations(ObjectId from)
        {
            if (Donated == null)
                return 0;
            for (int i = 0; i < Donated.Length; ++i)
                if (Donated[i].User == from)
                    return Donated[i].Donations;
            return 0;
        }

        public override string ToString()
        {
            return string.Format("{{Clan: {0}, Used: {1}, Total: {2}, Donated: {3}}}", Clan, Used, Total, Output.Enumerable(Donated));
        }
    }

    /// <summary>
    /// One user's donation count within a help request.
    /// </summary>
    public struct UserDonations
    {
        public ObjectId User;
        public int Donations;

        public UserDonations(ObjectId user, int donations)
        {
            User = user;
            Donations = donations;
        }

        public override string ToString()
        {
            return string.Format("{{User: {0}, Donations: {1}}}", User, Donations);
        }
    }
}
