/*
 * Reads and writes clan-war records (a war, its participants and their defenders) in a versioned
 * binary layout. Each record starts with a 7-bit encoded version number, and a 0 in that spot
 * stands for an absent record. Readers gate each later field on the version, so older streams
 * still parse, while writers always emit their newest version and every field. Nested records go
 * through the element readers and writers in this file, so a war's stream holds participant
 * records, and those hold defender records, each with its own version prefix.
 */
using System;
using Common.Nexus;
using BelriNex.Model.ClanWar;

namespace BelriNex.Common.Net.RPC
{
    public sealed partial class SerializationIo: IVersionedIoProvider
    {
        public static ClanWarDefender ReadClanWarDefenderVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            // A version of 0 yields the type's default without reading further;
            // WriteClanWarDefenderVersioned below always writes 2, so it never produces this case.
            if (elementFlags == default(Int32)) return default(ClanWarDefender);

            var result = new ClanWarDefender()
                {
                    Id = data.ReadObjectId(),
                    Points = data.Read7BitEncodedInt()
                };
            // HqLevel arrived in version 2, so a version-1 record ends after Points and HqLevel
            // keeps its default.
            if (elementFlags >= 2)
                result.HqLevel = data.Read7BitEncodedInt();
            return result;
        }

        public static ClanWarParticipant ReadClanWarParticipantVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return default(ClanWarParticipant);

            var result = new ClanWarParticipant() 
                {
                    Id = data.ReadObjectId(),
                    Defenders = data.ReadArray<ClanWarDefender>(ReadClanWarDefenderVersioned),
                    Rating = data.Read7BitEncodedInt()
                };
            return result;
        }

        public static ClanWarInfo ReadClanWarInfoVersioned(ByteReader data)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return null;

            var result = new ClanWarInfo();
            // Id is gated on version 3 yet sits before Participants in the stream, so a version-2
            // record starts directly with the participant array and then End.
            if(elementFlags >= 3)
                result.Id = data.ReadObjectId();
            result.Participants = data.ReadArray<ClanWarParticipant>(ReadClanWarParticipantVersioned);
            if(elementFlags >= 2)
                result.End = data.ReadDateTime();
            if (elementFlags >= 4)
                result.Finished = data.ReadBool();
            if (elementFlags >= 5)
                result.Category = data.Read7BitEncodedInt();
            return result;
        }

        /// <summary>
        /// Update overload: it reads the same layout into an existing object, so fields missing
        /// from an older version keep their current values instead of defaults, and a 0 version
        /// leaves the object untouched.
        /// </summary>
        public static void ReadClanWarInfoVersioned(ByteReader data, ClanWarInfo result)
        {
            var elementFlags = data.Read7BitEncodedInt();
            if (elementFlags == default(Int32)) return;
            if (elementFlags >= 3)
                result.Id = data.ReadObjectId();
            result.Participants = data.ReadArray<ClanWarParticipant>(ReadClanWarParticipantVersioned);
            if (elementFlags >= 2)
                result.End = data.ReadDateTime();
            if (elementFlags >= 4)
                result.Finished = data.ReadBool();
            if (elementFlags >= 5)
                result.Category = data.Read7BitEncodedInt();
        }

        public static void WriteClanWarDefenderVersioned(ByteWriter data, ClanWarDefender value)
        {
            data.Write7BitEncodedInt(2);
            data.WriteObjectId(value.Id);
            data.Write7BitEncodedInt(value.Points);
            data.Write7BitEncodedInt(value.HqLevel);
        }

        public static void WriteClanWarParticipantVersioned(ByteWriter data, ClanWarParticipant value) 
        {
            data.Write7BitEncodedInt(1);
            data.WriteObjectId(value.Id);
            data.WriteArray<ClanWarDefender>(value.Defenders, WriteClanWarDefenderVersioned);
            data.Write7BitEncodedInt(value.Rating);
        }
        public static void WriteClanWarInfoVersioned(ByteWriter data, ClanWarInfo value)
        {
            if (value == null) { data.Write7BitEncodedInt(0); return; }
            // Version 5 and then every field, in the order the readers expect: Id, Participants,
            // End, Finished, Category.
            data.Write7BitEncodedInt(5);
            data.WriteObjectId(value.Id);
            data.WriteArray<ClanWarParticipant>(value.Participants, WriteClanWarParticipantVersioned);
            data.WriteDateTime(value.End);
            data.WriteBool(value.Finished);
            data.Write7BitEncodedInt(value.Category);
        }
    }
}
