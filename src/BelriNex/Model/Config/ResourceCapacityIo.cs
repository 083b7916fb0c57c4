/*
 * Writes and reads a resource capacity pair: the resource id as one unsigned byte, then the
 * capacity as a 7-bit encoded integer.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public static class ResourceCapacityIo
    {
        public static void WriteResourceCapacity(this ByteWriter writer, ResourceCapacity value)
        {
            // Storing the id in one byte limits ResourceId values to 0..255 in the stream.
            writer.WriteUInt8((int) value.Resource);
            writer.Write7BitEncodedInt(value.Capacity);
        }

        public static ResourceCapacity ReadResourceCapacity(this ByteReader reader)
        {
            return new ResourceCapacity
            {
                Resource = (ResourceId) reader.ReadUInt8(),
                Capacity = reader.Read7BitEncodedInt()
            };
        }
    }
}
