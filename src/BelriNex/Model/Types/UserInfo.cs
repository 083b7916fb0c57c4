/*
 * UserInfo holds one player's public profile as a value type, and UserInfoIo moves it to and from
 * a binary stream and a string-keyed dictionary. The binary writer puts a format version first and
 * then the fields in a fixed order, and the reader must consume them in exactly that order. Older
 * streams below version 2 carry no Hq; the binary reader defaults it to 1, while the dictionary
 * parser defaults a missing Hq to 0.
 */
#region
using System;
using System.Collections.Generic;
using Common.Nexus;
using Model.Types;

#endregion

namespace BelriNex.Model.Types
{
    #region UserInfo

    public struct UserInfo : IObjectInfo, ICloneable
    {
        public int Level;
        public int Hq;
        public int League;
        public string Name;
        public int Country;
        public ObjectId Clan;
        public BelriNex.Model.Clan.ClanRank ClanRank;
        public int Rating;

        public ObjectId Id { get; set; }

        public override string ToString()
        {
            // Hq is printed after Level but passed last, which is why its placeholder is {8}
            // rather than a number in sequence.
            return
                string.Format(
                    "{{Id: {0}, Level: {1}, Hq: {8}, League: {2}, Name: {3}, Country: {4}, Clan: {5}, ClanRank: {6}, Rating: {7}}}",
                    Id, Level, League, Name, Country, Clan, ClanRank, Rating, Hq);
        }

        public object Clone()
        {
            // On a struct MemberwiseClone yields a shallow field copy, so the Name string
            // reference is shared with the original.
            return MemberwiseClone();
        }
    }

    public static class UserInfoIo
    {
        public static void WriteUserInfo(this ByteWriter writer, UserInfo value)
        {
            // The version tag is 2; ReadUserInfo reads Hq only when the tag is at least 2, so this
            // value and the order below must stay in step with the reader.
            writer.Write7BitEncodedInt(2);
            writer.WriteObjectId(value.Id);
            writer.Write7BitEncodedInt(value.Level);
            writer.Write7BitEncodedInt(value.Hq);
            writer.Write7BitEncodedInt(value.League);
            writer.WriteString(value.Name);
            writer.Write7BitEncodedInt(value.Country);
            writer.WriteObjectId(value.Clan);
            writer.Write7BitEncodedInt((int) value.ClanRank);
            writer.Write7BitEncodedInt(value.Rating);
        }

        public static UserInfo ReadUserInfo(this ByteReader reader)
        {
            var ver = reader.Read7BitEncodedInt();
            // Object initializers run top to bottom, so the reads happen in write order. For a
            // version 1 stream the integer after Level is taken as League and Hq becomes 1.
            return new UserInfo
            {
                Id = reader.ReadObjectId(),
                Level = reader.Read7BitEncodedInt(),
                Hq = ver >= 2 ? reader.Read7BitEncodedInt() : 1,
                League = reader.Read7BitEncodedInt(),
                Name = reader.ReadString(),
                Country = reader.Read7BitEncodedInt(),
                Clan = reader.ReadObjectId(),
                ClanRank = (BelriNex.Model.Clan.ClanRank) reader.Read7BitEncodedInt(),
                Rating = reader.Read7BitEncodedInt(),
            };
        }

        public static UserInfo ParseUserInfo(this object obj)
        {
            // The cast throws if obj is not a string-keyed dictionary, and every key except Hq
            // must be present or the indexer throws KeyNotFoundException.
            var map = (IDictionary<string, object>) obj;
            return new UserInfo
            {
                Id = map["Id"].ParseObjectId(),
                Level = map["Level"].Parse7BitEncodedInt(),
                Hq = map.ContainsKey("Hq") ? map["Hq"].Parse7BitEncodedInt() : 0,
                League = map["League"].Parse7BitEncodedInt(),
                Name = map["Name"].ParseString(),
                Country = map["Country"].Parse7BitEncodedInt(),
                Clan = map["Clan"].ParseObjectId(),
                ClanRank = (BelriNex.Model.Clan.ClanRank) map["ClanRank"].Parse7BitEncodedInt(),
                Rating = map["Rating"].Parse7BitEncodedInt(),
            };
        }

        /// <summary>
        /// Id and Clan both go through RenderObjectId, so the two ids render the same way.
        /// </summary>
        public static object RenderUserInfo(this UserInfo info)
        {
            var r = new Dictionary<string, object>();
            r["Id"] = info.Id.RenderObjectId();
            r["Level"] = info.Level;
            r["Hq"] = info.Hq;
            r["League"] = info.League;
            r["Name"] = info.Name;
            r["Country"] = info.Country;
            r["Clan"] = info.Clan.RenderObjectId();
            // ClanRank is stored as a plain int so that ParseUserInfo can read it back with the
            // same integer parse it uses for the other numbers.
            r["ClanRank"] = (int) info.ClanRank;
            r["Rating"] = info.Rating;
            return r;
        }
    }

    #endregion
}
