/*
 * Binary encoding of quest conditions and actions as a 7-bit type code followed by that type's
 * arguments, with 0 meaning null. Writing dispatches through a per-thread QuestConditionWriter
 * visitor that is rebound to each writer. Reading maps the code back to a constructor, or to a
 * shared Instance for types without arguments, so the writer's codes and argument order must match
 * these cases.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public static class QuestConditionIo {
		/// <summary>
		/// Created lazily once per thread and then reused, so concurrent writers on different
		/// threads never share a visitor.
		/// </summary>
		[ThreadStatic]
		static QuestConditionWriter _write;

		public static void WriteIQuestCondition(this ByteWriter writer, IQuestCondition value) {
            if(value == null)
                writer.Write7BitEncodedInt(0);
            else {
                (_write ?? (_write = new QuestConditionWriter())).Bind(writer);
                value.Accept(_write);
            }
        }

		public static IQuestCondition ReadIQuestCondition(this ByteReader reader) {
			int type = reader.Read7BitEncodedInt();
			switch(type) {
                case 0: return null;
                // C# evaluates arguments left to right, so in every case the constructor
                // parameters take the stream values in stored order.
                case 1: return new CompleteQuestCondition(ByteReaderUtils.ReadInt32SWithLen(reader));
                case 2: return new CompleteCampaignLevelCondition(reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                case 3: return new PutTreasureAction(reader.ReadResources());
                // Types without arguments return their shared Instance, so every read of such a
                // code yields the same object.
                case 4: return TakeTreasureCondition.Instance;
                case 5: return new SpawnMonsterAction(ByteReaderUtils.ReadInt32SWithLen(reader));
                case 6: return KillMonsterCondition.Instance;
                case 7: return TapCloseCondition.Instance;
                case 8: return StayCondition.Instance;
                case 9: return new KillCountCondition(reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                case 10: return new QuestTakenCondition(reader.Read7BitEncodedInt());
                case 11: return new WorkCondition(ByteReaderUtils.ReadStringsWithLen(reader));
                // Layout: a length-prefixed int array, then two 7-bit ints.
                case 12: return new BuildCondition(ByteReaderUtils.ReadInt32SWithLen(reader), reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                case 13: return new MakeArmyCondition(reader.Read7BitEncodedInt());
                case 14: return SetNameCondition.Instance;
                case 15: return new GiveUnitsAction(reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                case 16: return RevealCondition.Instance;
                case 17: return new GiveShieldAction(reader.ReadTimeSpan());
                case 18: return new PvpAttackCondition(reader.Read7BitEncodedInt());
                case 19: return new RemoveFlyerCondition(reader.Read7BitEncodedInt());
                // An array of int pairs, read by ReadIntInt.
                case 20: return new GenerateFlyerAction(reader.ReadArray(ByteReaderUtils.ReadIntInt));
                case 21: return SinkUnitsCondition.Instance;
                case 22: return SailingCondition.Instance;
                case 23: return NeverCondition.Instance;
                case 24: return new GiveArtifactAction(reader.ReadInt8());
                // Layout: an array of 7-bit ints, then two more 7-bit ints.
                case 25: return new ManyMonstersCondition(reader.ReadArray(ByteReaderUtils.Read7BitEncodedInt), reader.Read7BitEncodedInt(), reader.Read7BitEncodedInt());
                // Same type and layout as code 1; both codes read back as a
                // CompleteQuestCondition.
                case 26: return new CompleteQuestCondition(ByteReaderUtils.ReadInt32SWithLen(reader));
                case 27: return new ZorgWaveCondition(reader.Read7BitEncodedInt());
                case 28: return FillUnitsCondition.Instance;
			}
			// Codes outside 0–28 throw.
			throw new Exception(string.Format("Unknown condition type: {0}", type));
		}
    }
}
