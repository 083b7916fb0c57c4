/*
 * Wraps a battle summary with a record id, flags and both participant ids so it can travel as a
 * message body. It reports each non-empty participant as a mentioned user object, formats itself
 * for logs and clones shallowly.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
	public class BattleSummaryEx : IMessageBody, IObjectInfo, ICloneable
	{
		public BattleFlags Flags;
		public ObjectId Attacker;
		public ObjectId Defender;
		public BattleSummary Summary;

		public ObjectId Id { get; set; }

		public override string ToString()
		{
			return string.Format("{{Id: {0}, Flags: {1}, Stars: {2}, Damage: {3}, AttackerRatingChange: {4}, DefenderRatingChange: {5}, Resources: {6}, UsedUnits: {7}}}",
				Id, Flags, Summary.Stars, Summary.Damage, Summary.AttackerRatingChange, Summary.DefenderRatingChange, Summary.Resources, Output.Enumerable(Summary.UsedUnits));
		}

		public bool RevengeAvailable
		{
			// True only when neither the Revenge nor the Revenged bit is set, so a revenge battle
			// or one already revenged gives false.
			get { return (Flags & (BattleFlags.Revenge | BattleFlags.Revenged)) == 0; }
		}

		#region IMessageBody Implementation

		public IEnumerable<FullObjectId> MentionedObjects()
		{
			if (!Attacker.Empty)
				yield return ObjectKindUtils.User(Attacker);
			if (!Defender.Empty)
				yield return ObjectKindUtils.User(Defender);
		}

		#endregion

		public object Clone()
		{
			// MemberwiseClone copies fields only, so the clone and the original share one Summary
			// instance and edits through either show in both.
			return MemberwiseClone();
		}
	}
}
