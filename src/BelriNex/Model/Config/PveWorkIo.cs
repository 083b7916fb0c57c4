/*
 * Serializes a PveWork record to a byte stream and reads it back, writing a format version first
 * so the reader can skip fields that older streams lack. The writer and reader must keep the same
 * field order.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

using Res = BelriNex.Model.Types.Resources;

namespace BelriNex.Model.Config
{
    public static class PveWorkIo
    {
        public static void WritePveWork(this ByteWriter writer, PveWork value)
        {
            // The writer always emits version 3. The reader treats streams below version 3 as
            // having no name, and streams below version 2 as having no artifact either.
            writer.Write7BitEncodedInt(3);
            writer.Write7BitEncodedInt(value.Id);
            writer.WriteString(value.Name);
            writer.WriteTimeSpan(value.Time);
            writer.WriteResources(value.Reward);
            writer.WriteTimeSpan(value.Recharge);
            writer.WriteIQuestCondition(value.Condition);
            writer.Write7BitEncodedInt(value.Artifact);
        }

        public static PveWork ReadPveWork(this ByteReader reader)
        {
            int version = reader.Read7BitEncodedInt();
            PveWork result = new PveWork();
            result.Id = reader.Read7BitEncodedInt();
            // Old streams carry no name, so no bytes are consumed and the name defaults to empty.
            result.Name = version < 3 ? string.Empty : reader.ReadString();
            result.Time = reader.ReadTimeSpan();
            result.Reward = reader.ReadResources();
            result.Recharge = reader.ReadTimeSpan();
            result.Condition = reader.ReadIQuestCondition();
            result.Artifact = version < 2 ? 0 : reader.Read7BitEncodedInt();
            return result;
        }
    }
}
