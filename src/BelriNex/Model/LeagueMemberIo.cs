/*
 * Binary read and write of LeagueMember, with a format version written first; the object-form
 * render and parse both throw NotSupportedException.
 */
using Common.Nexus;

namespace BelriNex.Model {
    public static class LeagueMemberIo {
        public static LeagueMember ReadLeagueMember(this ByteReader reader) {
            // Data written before version 2 has only the id and rating, so the victory counters
            // default to 0.
            var version = reader.Read7BitEncodedInt();
            var res = new LeagueMember {
                Id = reader.ReadObjectId(),
                Rating = reader.Read7BitEncodedInt(),
                AttackVictories = version < 2 ? 0 : reader.Read7BitEncodedInt(),
                DefenceVictories = version < 2 ? 0 : reader.Read7BitEncodedInt()
            };
            return res;
        }

        public static void WriteLeagueMember(this ByteWriter writer, LeagueMember member) {
            // Always writes version 2, so the reader takes back all four fields.
            writer.Write7BitEncodedInt(2);
            writer.WriteObjectId(member.Id);
            writer.Write7BitEncodedInt(member.Rating);
            writer.Write7BitEncodedInt(member.AttackVictories);
            writer.Write7BitEncodedInt(member.DefenceVictories);
        }

        public static object RenderLeagueMember(this LeagueMember member) {
            throw new System.NotSupportedException();
        }

        public static LeagueMember ParseLeagueMember(this object input) {
            throw new System.NotSupportedException();
        }
    }
}
