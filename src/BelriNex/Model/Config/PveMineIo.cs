/*
 * Binary read and write for PveMine: version, id, then resources. The reader reads the version but
 * does not branch on it.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    using BelriNex.Model.Types;

    public static class PveMineIo
    {
        public static void WritePveMine(this ByteWriter writer, PveMine value)
        {
            const int currentVersion = 1;

            writer.Write7BitEncodedInt( currentVersion );
            writer.Write7BitEncodedInt( value.Id );
            writer.WriteResources( value.Resources );
        }

        public static PveMine ReadPveMine(this ByteReader reader)
        {
            // Only one layout exists, so the version only moves the reader forward.
            int version = reader.Read7BitEncodedInt();
            
            PveMine result = new PveMine();
            result.Id = reader.Read7BitEncodedInt();
            result.Resources = reader.ReadResources();
            return result;
        } 
    }
}
