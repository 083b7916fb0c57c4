/*
 * Writes and reads a Gifts value with a leading tag: 0 means null, and 1 is followed by Id, Total,
 * Gems and the receiver list. ReadGifts treats any nonzero tag as a present value and must read
 * the fields in the same order.
 */
using Common.Nexus;
using BelriNex.Model.Clan;

namespace BelriNex.Model.Clan
{
    public static class GiftsIo
    {
        public static void WriteGifts(this ByteWriter writer, Gifts value)
        {
            if (value == null)
            {
                writer.Write7BitEncodedInt(0);
                return;
            }
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedLong(value.Id);
            writer.Write7BitEncodedInt(value.Total);
            writer.Write7BitEncodedInt(value.Gems);
            writer.WriteList(value.Receivers, ObjectIdUtils.WriteObjectId);
        }

        public static Gifts ReadGifts(this ByteReader reader)
        {
            var tag = reader.Read7BitEncodedInt();
            if (tag == 0)
                return null;
            // Object initializers run in the order written, so Id, Total and Gems are read in the
            // same sequence the writer used.
            var result = new Gifts
            {
                Id = reader.Read7BitEncodedLong(),
                Total = reader.Read7BitEncodedInt(),
                Gems = reader.Read7BitEncodedInt()
            };
            reader.ReadList(result.Receivers, ObjectIdUtils.ReadObjectId);
            return result;
        }
    }
}
