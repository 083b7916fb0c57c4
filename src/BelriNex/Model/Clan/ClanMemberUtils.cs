/*
 * Reads and writes a ClanMember in a binary format that starts with a version number. The writer
 * always emits version 6 with every field. The reader accepts older versions and fills defaults:
 * join time now before 2, zero donations before 3, no logins before 4, level 1 before 5 and HQ
 * level 0 before 6. Reads and writes must keep the same field order.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Clan
{
    public static class ClanMemberUtils
    {
        public static ClanMember ReadClanMember(this ByteReader reader)
        {
            var version = reader.Read7BitEncodedInt();
            var user = reader.ReadObjectId();
            var rank = (ClanRank)reader.ReadUInt8();
            // Object initializer members run in textual order, so Level, Rating and HqLevel are
            // read from the stream in the order the writer puts them.
            var data = new MemberData
                {
                    Level = version < 5 ? 1 : reader.Read7BitEncodedInt(),
                    Rating = reader.Read7BitEncodedInt(),
                    HqLevel = version < 6 ? 0 : reader.Read7BitEncodedInt(),
                };
            var joinTime = version < 2 ? DateTime.UtcNow : reader.ReadDateTime();
            var member = new ClanMember(user, rank, data, joinTime);
            if (version >= 3)
            {
                member.Donated = reader.Read7BitEncodedInt();
                member.Received = reader.Read7BitEncodedInt();
            }
            if (version >= 4)
            {
                reader.ReadCollection(member.Logins, ByteReaderUtils.ReadDateTime);
            }
            return member;
        }

        /// <summary>
        /// With fake set, the id written is member.User.Fake() instead of member.User.
        /// </summary>
        public static void WriteClanMember(this ByteWriter writer, ClanMember member, bool mangled = true, bool fake = false)
        {
            // Adding a field means raising this number and adding a matching version branch in
            // ReadClanMember.
            writer.Write7BitEncodedInt(6);
            writer.WriteObjectId(!fake ? member.User : member.User.Fake());
            writer.WriteUInt8((int)member.Rank);
            writer.Write7BitEncodedInt(member.Level);
            writer.Write7BitEncodedInt(member.Rating);
            writer.Write7BitEncodedInt(member.HqLevel);
            writer.WriteDateTime(member.JoinTime);
            writer.Write7BitEncodedInt(member.Donated);
            writer.Write7BitEncodedInt(member.Received);
            writer.WriteCollection(member.Logins, ByteWriterUtils.WriteDateTime);
        }
    }
}
