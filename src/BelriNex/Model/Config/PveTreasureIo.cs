/*
 * Versioned binary read and write for PveTreasure. The writer emits version 4 with every field,
 * and the reader handles versions 1 to 4.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public static class PveTreasureIo
    {
        public static void WritePveTreasure(this ByteWriter writer, PveTreasure value)
        {
            const int currentVersion = 4;

            writer.Write7BitEncodedInt( currentVersion );
            writer.Write7BitEncodedInt( value.Id );
            writer.WriteResources( value.Resources );
            writer.Write7BitEncodedInt( value.Quest );
            writer.WriteBool( value.Remote );
        }

        public static PveTreasure ReadPveTreasure(this ByteReader reader)
        {
            int version = reader.Read7BitEncodedInt();
            
            PveTreasure result = new PveTreasure
            {
                Id = reader.Read7BitEncodedInt(),
                Resources = reader.ReadResources()
            };
            // Version 1 stored an extra array of int pairs here, which is read and discarded to
            // stay aligned.
            if ( version == 1 )
            {
                reader.ReadArray( ByteReaderUtils.ReadIntInt );
            }
            // Streams before version 3 have no quest id, so it becomes 0.
            result.Quest = version < 3 ? 0 : reader.Read7BitEncodedInt();
            // The && short-circuits, so the bool is read only for version 4 and later. Older
            // streams give false.
            result.Remote = version >= 4 && reader.ReadBool();
            return result;
        }
    }
}
