/*
 * Decodes clan-related values from a ByteReader field by field, in a fixed order that has to match
 * the order the bytes were written. ClanInfo and ClanWarStatus each have two readers: one
 * allocates and returns a new object, and the other overwrites an object the caller already holds.
 * Both forms read identical fields in identical order. The one-line readers have the
 * ByteReader-to-value shape that ByteReaderUtils.ReadList, ReadArray and ReadKeyValuePair take as
 * delegates.
 */
namespace BelriNex.Common.Net.RPC {
    public sealed class ClanEventsIo {
        /// <summary>
        /// The class has no fields and all its other members are static, so an instance carries no
        /// state.
        /// </summary>
        public ClanEventsIo() {
        }
        /// <summary>
        /// Reads six fields in order: the ObjectId, the name string, Icon and Members as 7-bit
        /// ints, the War bool, and League as a 7-bit int. A stream that ends early fails inside
        /// whichever reader call runs out of data.
        /// </summary>
        public static BelriNex.Model.Clan.ClanInfo ReadClanInfo(
            global::Common.Nexus.ByteReader data)
        {
            BelriNex.Model.Clan.ClanInfo result
                = new BelriNex.Model.Clan.ClanInfo();
            result.Id
                = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
            result.Name
                = data.ReadString();
            result.Icon
                = data.Read7BitEncodedInt();
            result.Members
                = data.Read7BitEncodedInt();
            result.War
                = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            result.League
                = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Overwrites every field of an existing ClanInfo in the same order as the allocating
        /// overload. With a null result, the ObjectId is read from data first and then the
        /// assignment throws, so the reader has already advanced.
        /// </summary>
        public static void ReadClanInfo(
            global::Common.Nexus.ByteReader data,
            BelriNex.Model.Clan.ClanInfo result)
        {
            result.Id
                = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
            result.Name
                = data.ReadString();
            result.Icon
                = data.Read7BitEncodedInt();
            result.Members
                = data.Read7BitEncodedInt();
            result.War
                = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            result.League
                = data.Read7BitEncodedInt();
        }
        /// <summary>
        /// Forwards to StoredMessageIo, giving a reader with the delegate shape the collection
        /// helpers accept.
        /// </summary>
        public static global::Model.Messages.StoredMessage ReadStoredMessage(
            global::Common.Nexus.ByteReader data)
        {
            return global::Model.Messages.StoredMessageIo.ReadStoredMessage(data);
        }
        /// <summary>
        /// Reads a 7-bit encoded long; it serves as the key reader for ReadKeyValuePairInt64Int32.
        /// </summary>
        public static long ReadInt64(
            global::Common.Nexus.ByteReader data)
        {
            return data.Read7BitEncodedLong();
        }
        public static int ReadInt32(
            global::Common.Nexus.ByteReader data)
        {
            return data.Read7BitEncodedInt();
        }
        /// <summary>
        /// Reads one pair as a 7-bit long key followed by a 7-bit int value, in that order, with
        /// the two wrappers above as the element readers.
        /// </summary>
        public static System.Collections.Generic.KeyValuePair<long, int> ReadKeyValuePairInt64Int32(
            global::Common.Nexus.ByteReader data)
        {
            return global::Common.Nexus.ByteReaderUtils.ReadKeyValuePair<long, int>(data, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadInt64, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadInt32);
        }
        /// <summary>
        /// Wraps ObjectIdUtils.ReadObjectId so that ReadClanWarStatus can hand it to ReadList for
        /// PastWars.
        /// </summary>
        public static global::Common.Nexus.ObjectId ReadObjectId(
            global::Common.Nexus.ByteReader data)
        {
            return global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
        }
        /// <summary>
        /// Wraps WeaponIo.ReadWeapon so that ReadClanWarStatus can hand it to ReadArray for
        /// Reserve.
        /// </summary>
        public static BelriNex.Model.Types.Weapon ReadWeapon(
            global::Common.Nexus.ByteReader data)
        {
            return BelriNex.Model.Types.WeaponIo.ReadWeapon(data);
        }
        /// <summary>
        /// Reads 17 fields in a fixed order. PastWars and Reserve are collections decoded element
        /// by element, Points and LastRatings use ReadInt32SWithLen, and the rest are DateTimes or
        /// single 7-bit ints.
        /// </summary>
        public static BelriNex.Model.Clan.ClanWarStatus ReadClanWarStatus(
            global::Common.Nexus.ByteReader data)
        {
            BelriNex.Model.Clan.ClanWarStatus result
                = new BelriNex.Model.Clan.ClanWarStatus();
            result.Id
                = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
            result.End
                = global::Common.Nexus.ByteReaderUtils.ReadDateTime(data);
            // PastWars comes back as a List, while Reserve at the end is read as an array.
            result.PastWars
                = global::Common.Nexus.ByteReaderUtils.ReadList<global::Common.Nexus.ObjectId>(data, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadObjectId);
            result.Points
                = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.WinRating
                = data.Read7BitEncodedInt();
            result.WinRatingChange
                = global::Common.Nexus.ByteReaderUtils.ReadDateTime(data);
            result.TotalPoints
                = data.Read7BitEncodedInt();
            result.TotalWins
                = data.Read7BitEncodedInt();
            result.TotalWars
                = data.Read7BitEncodedInt();
            result.LastPointsAvg
                = data.Read7BitEncodedInt();
            result.LeagueCounter
                = data.Read7BitEncodedInt();
            result.PrevPoints
                = data.Read7BitEncodedInt();
            result.LastRatings
                = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.PlaceInRating
                = data.Read7BitEncodedInt();
            result.PrevPlaceInRating
                = data.Read7BitEncodedInt();
            result.Version
                = data.Read7BitEncodedInt();
            result.Reserve
                = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Types.Weapon>(data, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadWeapon);
            return result;
        }
        /// <summary>
        /// Fills an existing status with the same 17 reads. Keep this overload in step with the one
        /// above: a field added to one but not the other makes the two consume different amounts of
        /// the same stream.
        /// </summary>
        public static void ReadClanWarStatus(
            global::Common.Nexus.ByteReader data,
            BelriNex.Model.Clan.ClanWarStatus result)
        {
            result.Id
                = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
            result.End
                = global::Common.Nexus.ByteReaderUtils.ReadDateTime(data);
            result.PastWars
                = global::Common.Nexus.ByteReaderUtils.ReadList<global::Common.Nexus.ObjectId>(data, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadObjectId);
            result.Points
                = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.WinRating
                = data.Read7BitEncodedInt();
            result.WinRatingChange
                = global::Common.Nexus.ByteReaderUtils.ReadDateTime(data);
            result.TotalPoints
                = data.Read7BitEncodedInt();
            result.TotalWins
                = data.Read7BitEncodedInt();
            result.TotalWars
                = data.Read7BitEncodedInt();
            result.LastPointsAvg
                = data.Read7BitEncodedInt();
            result.LeagueCounter
                = data.Read7BitEncodedInt();
            result.PrevPoints
                = data.Read7BitEncodedInt();
            result.LastRatings
                = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.PlaceInRating
                = data.Read7BitEncodedInt();
            result.PrevPlaceInRating
                = data.Read7BitEncodedInt();
            result.Version
                = data.Read7BitEncodedInt();
            result.Reserve
                = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Types.Weapon>(data, global::BelriNex.Common.Net.RPC.ClanEventsIo.ReadWeapon);
        }
    }
}
