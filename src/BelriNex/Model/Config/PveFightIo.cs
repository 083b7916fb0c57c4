/*
 * Versioned binary read and write for PveFight. The writer always emits version 4 with id,
 * monsters and quest, and the reader also accepts older layouts.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    public static class PveFightIo
    {
        public static void WritePveFight(this ByteWriter writer, PveFight value)
        {
            const int currentVersion = 4;

            writer.Write7BitEncodedInt( currentVersion );
            writer.Write7BitEncodedInt( value.Id );
            writer.WriteArray(value.Monsters, ByteWriterUtils.WriteIntInt);
            writer.Write7BitEncodedInt(value.Quest);
        }

        public static PveFight ReadPveFight(this ByteReader reader)
        {
            int version = reader.Read7BitEncodedInt();
            PveFight result = new PveFight
            {
                Id = reader.Read7BitEncodedInt(),
                Monsters = reader.ReadArray(ByteReaderUtils.ReadIntInt)
            };
            // Version 2 streams carry an extra TimeSpan after the monsters, which is read and
            // discarded to stay aligned.
            if ( version == 2 )
            {
                reader.ReadTimeSpan();
            }
            // Streams before version 4 have no quest id, so Quest stays 0.
            if ( version >= 4 )
            {
                result.Quest = reader.Read7BitEncodedInt();
            }
            return result;
        } 
    }
}
