/*
 * Tracks a help request's capacity as Total, split into committed Used and pending _locked weight,
 * along with a donation count for each user. Lock reserves weight and counts one donation, and
 * Release undoes both. Commit moves the locked weight into Used and leaves the donation counts as
 * they are.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Messages;

namespace BelriNex.Model.Clan
{
	public class HelpRequest
	{
		public readonly long Id;
		public readonly ObjectId Target;
		public readonly int Total;
		public int Used { get; private set; }
		public readonly List<UserDonations> Donated;
		private int _locked;
		public const int UserDonateLimit = 5;

		public HelpRequest(long id, ObjectId target, int total, int used)
		{
			Id = id;
			Target = target;
			Total = total;
			Used = used;
            Donated = new List<UserDonations>();
		}

		public ClanReply Lock(ObjectId user, int weight)
		{
			// Rejects the lock when committed, pending and new weight together exceed Total; with
			// Total 10, Used 6 and 2 locked, a weight of 3 fails.
			if (Total < (Used + _locked + weight))
				return ClanReply.NoSpace;
			var any = false;
			for (var i = 0; i != Donated.Count; ++i)
			{
				var d = Donated[i];
				if (d.User != user) continue;
				var don = Donated[i].Donations;
				// A user may hold at most UserDonateLimit counted donations. The entry is replaced
				// with a new one rather than edited in place.
				if (UserDonateLimit <= don) return ClanReply.TooMany;
				Donated[i] = new UserDonations(user, don + 1);
				any = true;
				break;
			}
			if (!any)
				Donated.Add(new UserDonations(user, 1));
			_locked += weight;
			return ClanReply.Success;
		}

		public void Release(ObjectId user, int weight)
		{
			_locked -= weight;
            for (var i = 0; i != Donated.Count; ++i)
			{
                var d = Donated[i];
				if (d.User != user) continue;
				var don = Donated[i].Donations;
				// An entry that reaches zero donations is removed, so the list holds only users
				// with at least one donation.
				if (don == 1)
                    Donated.RemoveAt(i);
				else
                    Donated[i] = new UserDonations(user, don - 1);
				break;
			}
		}

		public void Commit(int weight)
		{
			Used += weight;
			_locked -= weight;
		}
	}
}
