/*
 * Binary encoding of ArtifactGiven: a leading 1, then the piece number.
 */
namespace BelriNex.Model.Pve
{
    public static class ArtifactGivenIo
    {
        public static void WriteArtifactGiven(this global::Common.Nexus.ByteWriter writer, BelriNex.Model.Pve.ArtifactGiven value)
        {
            writer.Write7BitEncodedInt(1); 
            writer.Write7BitEncodedInt(value.Piece);
        }
        
        public static BelriNex.Model.Pve.ArtifactGiven ReadArtifactGiven(this global::Common.Nexus.ByteReader reader)
        {
            // The leading number is read and discarded so that the piece is read from the right
            // position.
            reader.Read7BitEncodedInt();
            var artifactGiven = new BelriNex.Model.Pve.ArtifactGiven { Piece = reader.Read7BitEncodedInt() };

            return artifactGiven;
        }
    }
}
