/*
 * Accumulates clan war ratings per member and per clan. The totals are updated alongside every
 * member change.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Common {
	/// <summary>
	/// This is a struct, so AddInfo must write the changed copy back into the dictionary or the
	/// change is lost.
	/// </summary>
	public struct ClanWarMemberInfo {
		public readonly ObjectId Id;
		public int AttackRating;
		public int DefenceRating;
		public bool IsDefender;

		public ClanWarMemberInfo(ObjectId id) {
			Id = id;
			AttackRating = DefenceRating = 0;
			IsDefender = false;
		}
		public int TotalRating {
			get { return AttackRating + DefenceRating; }
		}
	}

	public class ClanInWarInfo {
		public readonly ObjectId ClanId;
		public readonly Dictionary<ObjectId, ClanWarMemberInfo> MemberInfos = new Dictionary<ObjectId, ClanWarMemberInfo>();

		public int TotalRating { get; private set; }
		public int TotalFights { get; private set; }

		public ClanInWarInfo(ObjectId clanId) {
			ClanId = clanId;
		}

		private void AddInfo(ObjectId id, int attackRating, int defenceRating, bool isDefender) {
			ClanWarMemberInfo info;
			if (!MemberInfos.TryGetValue(id, out info)) {
				info = new ClanWarMemberInfo(id);
			}
			info.AttackRating += attackRating;
			info.DefenceRating += defenceRating;
			// Once true, IsDefender stays true.
			info.IsDefender |= isDefender;
			MemberInfos[id] = info;
			TotalRating += attackRating + defenceRating;
			// A fight counts only for a nonzero rating. AddAttackerInfo(id, 5) then
			// AddDefender(id) gives TotalRating 5 and TotalFights 1.
			if (attackRating != 0 || defenceRating != 0) {
				TotalFights += 1;
			}
		}

		public void AddAttackerInfo(ObjectId id, int rating) {
			AddInfo(id, rating, 0, false);
		}

		public void AddDefenderInfo(ObjectId id, int rating) {
			// This does not set IsDefender; only AddDefender does.
			AddInfo(id, 0, rating, false);
		}

		public void AddDefender(ObjectId id) {
			AddInfo(id, 0, 0, true);
		}
	}
}
