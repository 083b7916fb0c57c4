/*
 * Binary encoding of UserDonations: the user's object id, then the donation count, with no leading
 * number.
 */
using Common.Nexus;

namespace BelriNex.Model.Messages
{
    public static class UserDonationsIo
    {
        public static void WriteUserDonations(this ByteWriter writer, UserDonations value)
        {
            writer.WriteObjectId(value.User); writer.Write7BitEncodedInt(value.Donations);
        }
        
        public static UserDonations ReadUserDonations(this ByteReader reader)
        {
            // Initializers run in the order written, so the user id is read before the count.
            var donations = new UserDonations {User = reader.ReadObjectId(), Donations = reader.Read7BitEncodedInt()};

            return donations;
        }
    }
}
