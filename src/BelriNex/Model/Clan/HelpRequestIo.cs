/*
 * Writes a HelpRequest to a ByteWriter and reads it back. A 7-bit flag comes first: 0 means null
 * and nothing else follows, 1 means id, target, total, used and the donation list follow in that
 * order. The reader takes the fields in the same order, so the two methods must always change
 * together.
 */
using Common.Nexus;
using BelriNex.Model.Messages;

namespace BelriNex.Model.Clan
{
    public static class HelpRequestIo
    {
        public static void WriteHelpRequest(this ByteWriter writer, HelpRequest value)
        {
            if(value == null)
            {
                writer.Write7BitEncodedInt(0);
                return;
            }
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedLong(value.Id);
            ObjectIdUtils.WriteObjectId(writer, value.Target);
            writer.Write7BitEncodedInt(value.Total);
            writer.Write7BitEncodedInt(value.Used);
            writer.WriteList(value.Donated, UserDonationsIo.WriteUserDonations);
        }

        public static HelpRequest ReadHelpRequest(this ByteReader reader)
        {
            int gotValue = reader.Read7BitEncodedInt();
            if(gotValue == 0)
            {
                return null;
            }
            long id = reader.Read7BitEncodedLong();
            ObjectId target = ObjectIdUtils.ReadObjectId(reader);
            int total = reader.Read7BitEncodedInt();
            int used = reader.Read7BitEncodedInt();
            HelpRequest ret = new HelpRequest(id, target, total, used);
            // The donations are read into ret.Donated after construction, because the constructor
            // takes only the four scalar fields.
            reader.ReadList(ret.Donated, UserDonationsIo.ReadUserDonations);
            return ret;
        }
    }
}
