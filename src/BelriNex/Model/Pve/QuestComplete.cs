/*
 * Event content marking a finished quest by id, with visitor dispatch and a versioned binary form.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Pve
{
	public struct QuestComplete : IPveEventContent
	{
		public int Quest;

		public QuestComplete(int quest)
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

	public static class QuestCompleteIo
	{
		public static void WriteQuestComplete(this ByteWriter writer, QuestComplete value)
		{
			// Writes format version 1 before the quest id.
			writer.Write7BitEncodedInt(1);
			writer.Write7BitEncodedInt(value.Quest);
		}

		public static QuestComplete ReadQuestComplete(this ByteReader reader)
		{
			// The version is read and discarded, since only one layout exists.
			reader.Read7BitEncodedInt();
			return new QuestComplete
			{
				Quest = reader.Read7BitEncodedInt()
			};
		}
	}
}
