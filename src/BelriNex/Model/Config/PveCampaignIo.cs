/*
 * Binary read and write for PveCampaign: a 7-bit encoded version, then the name string.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Nexus;

    public static class PveCampaignIo
    {
        public static void WritePveCampaign(this ByteWriter writer, PveCampaign value)
        {
            const int currentVersion = 1;

            writer.Write7BitEncodedInt( currentVersion );
            writer.WriteString( value.Name );
        }

        public static PveCampaign ReadPveCampaign(this ByteReader reader)
        {
            // The version is read only to move past it, since every version has the same layout
            // here.
            int version = reader.Read7BitEncodedInt();
            
            PveCampaign result = new PveCampaign( reader.ReadString() );
            return result;
        } 
    }
}
