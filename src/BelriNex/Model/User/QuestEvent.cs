/*
 * A value pairing a quest event type with an id, with equality by both fields and a matching hash.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
	public struct QuestEvent
	{
		[Version(1, 0)]
		public QuestEventType Type;
		public int Id;

		public QuestEvent(QuestEventType type, int id)
		{
			Id = id;
			Type = type;
		}

		public bool Equals(QuestEvent other)
		{
			return Type == other.Type && Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			return obj is QuestEvent && Equals((QuestEvent)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines type and id by multiplying the type by 397 and xoring with the id,
				// wrapping on overflow.
				return ((int)Type * 397) ^ Id;
			}
		}

		public override string ToString()
		{
			return string.Format("{{Type: {0}, Id: {1}}}", Type, Id);
		}
	}
}
