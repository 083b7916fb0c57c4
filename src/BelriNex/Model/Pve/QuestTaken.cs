/*
 * Event content marking a quest as taken by id, with visitor dispatch and a versioned binary form.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Pve
{
	public struct QuestTaken : IPveEventContent
	{
		public int Quest;

		public QuestTaken(int quest)
		{
			Quest = quest;
		}

		public void Accept(IPveEventContentVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override string ToString()
		{
			return String.Format("{{Quest: {0}}}", Quest);
		}
	}

	public static class QuestTakenIo
	{
		public static void WriteQuestTaken(this ByteWriter writer, QuestTaken value)
		{
			// Writes format version 1 ahead of the quest id.
			writer.Write7BitEncodedInt(1);
			writer.Write7BitEncodedInt(value.Quest);
		}

		public static QuestTaken ReadQuestTaken(this ByteReader reader)
		{
			// Reads past the version number without checking it.
			reader.Read7BitEncodedInt();
			return new QuestTaken
			{
				Quest = reader.Read7BitEncodedInt()
			};
		}
	}
}
