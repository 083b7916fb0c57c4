/*
 * Reads and writes a clan's war status, single clan-war battles and the battle collection, all in
 * the same prefix-versioned layout: a leading 7-bit version, 0 for null, and later fields read
 * only when the version is high enough. ClanWarStatus and ClanWarBattle each have a create reader
 * that builds a new object and an update reader that assigns into an existing one. ClanWarBattles
 * has only the update form, which fills the existing Value list. Weapon arrays go through
 * ReadWeaponVersioned and WriteWeaponVersioned, and ObjectId gets thin wrappers so it can serve as
 * an element reader or writer.
 */
using System;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.ClanWar;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;


namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {
        /// <summary>
        /// Wraps ReadObjectId in the Func&lt;ByteReader, T&gt; shape that ReadList expects for its
        /// elements.
        /// </summary>
        public static ObjectId ReadObjectIdVersioned(ByteReader data)
        {
            return data.ReadObjectId();
        }

        public static ClanWarStatus ReadClanWarStatusVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return null;


            var result = new ClanWarStatus();
            // Id and End exist from version 1 and are always read; everything after them is gated,
            // in the same order WriteClanWarStatusVersioned writes it.
            result.Id = data.ReadObjectId();
            result.End = data.ReadDateTime();
            if (elementFlags >= 2)
            {
                result.PastWars = data.ReadList<ObjectId>(ReadObjectIdVersioned);
            }
            if (elementFlags >= 3)
            {
                result.Points = data.ReadInt32SWithLen();
            }
            // Version 4 added five fields together, so a version-3 stream ends after Points and
            // all five stay at their defaults.
            if (elementFlags >= 4)
            {
                result.WinRating = data.Read7BitEncodedInt();
                result.WinRatingChange = data.ReadDateTime();
                result.TotalPoints = data.Read7BitEncodedInt();
                result.TotalWins = data.Read7BitEncodedInt();
                result.TotalWars = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 5)
            {
                result.LastPointsAvg = data.Read7BitEncodedInt();
                result.LeagueCounter = data.Read7BitEncodedInt();
                result.PrevPoints = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 6)
            {
                result.LastRatings = data.ReadInt32SWithLen();
            }
            if (elementFlags >= 7)
            {
                result.PlaceInRating = data.Read7BitEncodedInt();
                result.PrevPlaceInRating = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 8)
            {
                result.Version = data.Read7BitEncodedInt();
            }
            // Reserve is the newest field; WriteClanWarStatusVersioned writes version 9, so
            // current streams always carry it.
            if (elementFlags >= 9)
            {
                result.Reserve = data.ReadArray<Weapon>(ReadWeaponVersioned);
            }
            return result;
        }

        /// <summary>
        /// Update counterpart: it assigns into an existing status and leaves fields missing from an
        /// older version unchanged; a 0 version leaves the object as it was.
        /// </summary>
        public static void ReadClanWarStatusVersioned(ByteReader data, ClanWarStatus result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            result.Id = data.ReadObjectId();
            result.End = data.ReadDateTime();
            if (elementFlags >= 2)
            {
                // Unlike the create reader, this passes the existing PastWars collection to
                // ReadList instead of assigning a new one, so the property keeps referring to the
                // same list instance.
                data.ReadList<ObjectId>(result.PastWars, ReadObjectIdVersioned);
            }
            if (elementFlags >= 3)
            {
                result.Points = data.ReadInt32SWithLen();
            }
            if (elementFlags >= 4)
            {
                result.WinRating = data.Read7BitEncodedInt();
                result.WinRatingChange = data.ReadDateTime();
                result.TotalPoints = data.Read7BitEncodedInt();
                result.TotalWins = data.Read7BitEncodedInt();
                result.TotalWars = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 5)
            {
                result.LastPointsAvg = data.Read7BitEncodedInt();
                result.LeagueCounter = data.Read7BitEncodedInt();
                result.PrevPoints = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 6)
            {
                result.LastRatings = data.ReadInt32SWithLen();
            }
            if (elementFlags >= 7)
            {
                result.PlaceInRating = data.Read7BitEncodedInt();
                result.PrevPlaceInRating = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 8)
            {
                result.Version = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 9)
            {
                // Reserve, by contrast, is replaced with a newly read array.
                result.Reserve = data.ReadArray<Weapon>(ReadWeaponVersioned);
            }
        }

        /// <summary>
        /// ObjectId element writer that matches ReadObjectIdVersioned; it is used for PastWars and
        /// registered in the write lookup.
        /// </summary>
        public static void WriteObjectIdVersioned(ByteWriter data, ObjectId value)
        {
            data.WriteObjectId(value);
        }

        public static void WriteClanWarStatusVersioned(ByteWriter data, ClanWarStatus value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Always writes version 9 and then every field, so the write order here must stay in
            // step with the gates in both readers.
            data.Write7BitEncodedInt(9);
            data.WriteObjectId(value.Id);
            data.WriteDateTime(value.End);
            data.WriteList<ObjectId>(value.PastWars, WriteObjectIdVersioned);
            data.WriteInt32SWithLen(value.Points);
            data.Write7BitEncodedInt(value.WinRating);
            data.WriteDateTime(value.WinRatingChange);
            data.Write7BitEncodedInt(value.TotalPoints);
            data.Write7BitEncodedInt(value.TotalWins);
            data.Write7BitEncodedInt(value.TotalWars);
            data.Write7BitEncodedInt(value.LastPointsAvg);
            data.Write7BitEncodedInt(value.LeagueCounter);
            data.Write7BitEncodedInt(value.PrevPoints);
            data.WriteInt32SWithLen(value.LastRatings);
            data.Write7BitEncodedInt(value.PlaceInRating);
            data.Write7BitEncodedInt(value.PrevPlaceInRating);
            data.Write7BitEncodedInt(value.Version);
            data.WriteArray<Weapon>(value.Reserve, WriteWeaponVersioned);
        }

        public static ClanWarBattle ReadClanWarBattleVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return null;

            // The object initializer evaluates in textual order, which is also the stream order:
            // both clan numbers, then the attacker, defender and battle ids, then stars.
            var result = new ClanWarBattle()
                {
                    AttackerClan = data.Read7BitEncodedInt(), 
                    DefenderClan = data.Read7BitEncodedInt(), 
                    Attacker = data.ReadObjectId(),
                    Defender = data.ReadObjectId(), 
                    Battle = data.ReadObjectId(),
                    Stars = data.Read7BitEncodedInt(),
                };
            // The unit arrays came in version 2 and Logic with ConfigSignsSum in version 3, so a
            // version-1 battle ends after Stars.
            if(elementFlags >= 2)
            {
                result.UsedUnits = data.ReadArray<Weapon>(ReadWeaponVersioned);
                result.ClanUnits = data.ReadArray<Weapon>(ReadWeaponVersioned);
            }
            if(elementFlags >= 3)
            {
                result.Logic = data.Read7BitEncodedInt();
                result.ConfigSignsSum = data.Read7BitEncodedInt();
            }
            return result;
        }

        /// <summary>
        /// Update form, reached through the lookup table; it reads the same layout as above and
        /// assigns into an existing battle.
        /// </summary>
        public static void ReadClanWarBattleVersioned(ByteReader data, ClanWarBattle result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            result.AttackerClan = data.Read7BitEncodedInt();
            result.DefenderClan = data.Read7BitEncodedInt();
            result.Attacker = data.ReadObjectId();
            result.Defender = data.ReadObjectId();
            result.Battle = data.ReadObjectId();
            result.Stars = data.Read7BitEncodedInt();
            if (elementFlags >= 2)
            {
                result.UsedUnits = data.ReadArray<Weapon>(ReadWeaponVersioned);
                result.ClanUnits = data.ReadArray<Weapon>(ReadWeaponVersioned);
            }
            if (elementFlags >= 3)
            {
                result.Logic = data.Read7BitEncodedInt();
                result.ConfigSignsSum = data.Read7BitEncodedInt();
            }
        }

        /// <summary>
        /// Only the update form exists for the collection. A nonzero version means the battle list
        /// follows and is read into the existing Value. Each element has its own version prefix and
        /// may be 0 for a null battle.
        /// </summary>
        public static void ReadClanWarBattlesVersioned(ByteReader data, ClanWarBattles result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == 0) return;
            data.ReadList<ClanWarBattle>(result.Value, ReadClanWarBattleVersioned);
        }

        /// <summary>
        /// Null is written as version 0, which ReadClanWarBattleVersioned turns back into null.
        /// </summary>
        public static void WriteClanWarBattleVersioned(ByteWriter data, ClanWarBattle value)
        {
            if(value == null)
            { 
                data.Write7BitEncodedInt(0); 
                return; 
             
            }
            data.Write7BitEncodedInt(3);
            data.Write7BitEncodedInt(value.AttackerClan);
            data.Write7BitEncodedInt(value.DefenderClan);
            data.WriteObjectId(value.Attacker);
            data.WriteObjectId(value.Defender);
            data.WriteObjectId(value.Battle);
            data.Write7BitEncodedInt(value.Stars);
            data.WriteArray<Weapon>(value.UsedUnits, WriteWeaponVersioned);
            data.WriteArray<Weapon>(value.ClanUnits, WriteWeaponVersioned);
            data.Write7BitEncodedInt(value.Logic);
            data.Write7BitEncodedInt(value.ConfigSignsSum);
        }

        public static void WriteClanWarBattlesVersioned(ByteWriter data, ClanWarBattles value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Version 1 of the collection holds only the list; WriteList calls
            // WriteClanWarBattleVersioned for each element.
            data.Write7BitEncodedInt(1);
            data.WriteList<ClanWarBattle>(value.Value, WriteClanWarBattleVersioned);
        }
    }
}
