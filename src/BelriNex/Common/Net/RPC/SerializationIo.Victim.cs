/*
 * Versioned reading and writing of records about other players: recent defences, victims and
 * received donations. Each record opens with a 7-bit version, and 0 means absent. Victim has grown
 * to eleven versions, and both of its readers gate each batch of fields on the version, while
 * every writer emits its newest version with all fields. RecentDefence and ReceivedDonation are
 * read whole in create form, whereas a Victim can be created or read into an existing instance.
 */
using System;
using Common.Nexus;
using BelriNex.Model.User;
using BelriNex.Model.Types;
using Common.Geometry;

namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {

        public static RecentDefence ReadRecentDefenceVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            // A 0 version yields default(RecentDefence); the writer below always emits 1, so it
            // never writes that case.
            if (elementFlags == default(int)) return default(RecentDefence);

            return new RecentDefence()
                {
                    Attacker = data.ReadObjectId(),
                    Time = data.ReadDateTime(),
                    RatingChange = data.ReadSByte()
                };
        }

        public static void WriteRecentDefenceVersioned(ByteWriter data, RecentDefence value)
        {
            data.Write7BitEncodedInt(1);
            data.WriteObjectId(value.Attacker);
            data.WriteDateTime(value.Time);
            data.WriteSByte(value.RatingChange);
        }

        public static Victim ReadVictimVersioned(ByteReader data)
        { 
            var elementFlags = data.Read7BitEncodedInt();
            // A 0 version returns null; any other value reads the five version-1 fields and then
            // the gated groups.
            if(elementFlags == 0) return null;
            var result = new Victim()
                {
                    Id = data.ReadObjectId(),
                    Rating = data.Read7BitEncodedInt(),
                    Time = data.ReadDateTime(),
                    RichGold = data.ReadBool(),
                    RichSteam = data.ReadBool()
                };
            // Each gate adds fields in the order WriteVictimVersioned emits them; for example, a
            // version-4 stream ends after Level, leaving Shield and everything later at their
            // defaults.
            if(elementFlags >= 2)
            {
                result.HqLevel = data.Read7BitEncodedInt();
            }
            if(elementFlags >= 3)
            {
                // HasDefenceFlags is one unsigned byte, matching WriteUInt8 on the write side.
                result.HasDefenceFlags = data.ReadUInt8();
            }
            if (elementFlags >= 4)
            {
                result.Level = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 5)
            {
                result.Shield = data.ReadDateTime();
            }
            if (elementFlags >= 6)
            {
                result.BotAttackRating = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 7)
            {
                result.Clan = data.ReadObjectId();
            }
            if (elementFlags >= 8)
            {
                result.OnlineHours = data.Read7BitEncodedLong();
            }
            // Version 9 added eight fields at once, from Country to ResourcesTime, so a version-8
            // stream stops after OnlineHours.
            if (elementFlags >= 9)
            {
                result.Country = data.Read7BitEncodedInt();
                result.Language = data.Read7BitEncodedInt();
                result.GoldNow = data.Read7BitEncodedInt();
                result.GoldMax = data.Read7BitEncodedInt();
                result.SteamNow = data.Read7BitEncodedInt();
                result.SteamMax = data.Read7BitEncodedInt();
                result.Production = data.Read7BitEncodedInt();
                result.ResourcesTime = data.ReadDateTime();
            }
            if (elementFlags >= 10)
            {
                result.GoldStorage = data.Read7BitEncodedInt();
                result.SteamStorage = data.Read7BitEncodedInt();
                result.AntiBotDefenceQuality = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 11)
                result.TowersSumLevel = data.Read7BitEncodedInt();

            return result;
        }

        /// <summary>
        /// Update overload with the same layout. Fields beyond the stream's version keep the values
        /// the instance already had, and a 0 version changes nothing.
        /// </summary>
        public static void ReadVictimVersioned(ByteReader data, Victim result)
        { 
            var elementFlags = data.Read7BitEncodedInt();
            if(elementFlags == 0) return;
            result.Id = data.ReadObjectId();
            result.Rating = data.Read7BitEncodedInt();
            result.Time = data.ReadDateTime();
            result.RichGold = data.ReadBool();
            result.RichSteam = data.ReadBool();
            if(elementFlags >= 2)
            {
                result.HqLevel = data.Read7BitEncodedInt();
            }
            if(elementFlags >= 3)
            {
                result.HasDefenceFlags = data.ReadUInt8();
            }
            if (elementFlags >= 4)
            {
                result.Level = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 5)
            {
                result.Shield = data.ReadDateTime();
            }
            if (elementFlags >= 6)
            {
                result.BotAttackRating = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 7)
            {
                result.Clan = data.ReadObjectId();
            }
            if (elementFlags >= 8)
            {
                result.OnlineHours = data.Read7BitEncodedLong();
            }
            if (elementFlags >= 9)
            {
                result.Country = data.Read7BitEncodedInt();
                result.Language = data.Read7BitEncodedInt();
                result.GoldNow = data.Read7BitEncodedInt();
                result.GoldMax = data.Read7BitEncodedInt();
                result.SteamNow = data.Read7BitEncodedInt();
                result.SteamMax = data.Read7BitEncodedInt();
                result.Production = data.Read7BitEncodedInt();
                result.ResourcesTime = data.ReadDateTime();
            }
            if (elementFlags >= 10)
            {
                result.GoldStorage = data.Read7BitEncodedInt();
                result.SteamStorage = data.Read7BitEncodedInt();
                result.AntiBotDefenceQuality = data.Read7BitEncodedInt();
            }
            if (elementFlags >= 11)
                result.TowersSumLevel = data.Read7BitEncodedInt();
        }

        public static void WriteVictimVersioned(ByteWriter data, Victim value)
        {
            if(value == null) { data.Write7BitEncodedInt(0); return; }
            // Version 11 with every field. Any new field has to be appended after TowersSumLevel
            // and gated on a higher number in both readers, or older streams would misalign.
            data.Write7BitEncodedInt(11);
            
            data.WriteObjectId(value.Id);
            data.Write7BitEncodedInt(value.Rating);
            data.WriteDateTime(value.Time);
            data.WriteBool(value.RichGold);
            data.WriteBool(value.RichSteam);
            data.Write7BitEncodedInt(value.HqLevel);
            data.WriteUInt8(value.HasDefenceFlags);
            data.Write7BitEncodedInt(value.Level);
            data.WriteDateTime(value.Shield);
            data.Write7BitEncodedInt(value.BotAttackRating);
            data.WriteObjectId(value.Clan);
            // OnlineHours is written as a 7-bit long, the only 64-bit field of a Victim.
            data.Write7BitEncodedLong(value.OnlineHours);
            data.Write7BitEncodedInt(value.Country);
            data.Write7BitEncodedInt(value.Language);
            data.Write7BitEncodedInt(value.GoldNow);
            data.Write7BitEncodedInt(value.GoldMax);
            data.Write7BitEncodedInt(value.SteamNow);
            data.Write7BitEncodedInt(value.SteamMax);
            data.Write7BitEncodedInt(value.Production);
            data.WriteDateTime(value.ResourcesTime);
            data.Write7BitEncodedInt(value.GoldStorage);
            data.Write7BitEncodedInt(value.SteamStorage);
            data.Write7BitEncodedInt(value.AntiBotDefenceQuality);
            data.Write7BitEncodedInt(value.TowersSumLevel);
        }

        public static ReceivedDonation ReadReceivedDonationVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            // A 0 version yields default(ReceivedDonation); WriteReceivedDonationVersioned always
            // writes 1.
            if (elementFlags == default(Int32)) return default(ReceivedDonation);

            return new ReceivedDonation()
                {
                    Donator = data.ReadObjectId(),
                    Unit = data.Read7BitEncodedInt(),
                    Level = data.Read7BitEncodedInt()
                };
        }

        public static void WriteReceivedDonationVersioned(ByteWriter data, ReceivedDonation value) 
        {
            // Version-1 layout: the donator id, then unit and level as 7-bit integers.
            data.Write7BitEncodedInt(1);
            data.WriteObjectId(value.Donator);
            data.Write7BitEncodedInt(value.Unit);
            data.Write7BitEncodedInt(value.Level);
        }
    }
}
