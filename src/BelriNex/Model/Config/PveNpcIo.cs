/*
 * Binary read and write for PveNpc: version, name, then the condition.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    public static class PveNpcIo
    {
        public static void WritePveNpc(this ByteWriter writer, PveNpc value)
        {
            const int currentVersion = 1;

            writer.Write7BitEncodedInt(currentVersion);
            writer.WriteString(value.Name);
            writer.WriteIQuestCondition(value.Condition);
        }

        public static PveNpc ReadPveNpc(this ByteReader reader)
        {
            // The version is read and dropped, because the layout has one form.
            reader.Read7BitEncodedInt();
            
            PveNpc result = new PveNpc();
            result.Name = reader.ReadString();
            result.Condition = reader.ReadIQuestCondition();
            return result;
        } 
    }
}
