/*
 * Registers one write/read pair per league block with the base block serializer: members, old
 * ratings, round info and fake members. In mangled mode, fake members are written inside the
 * members block and their own block is skipped, so a reader loads them as ordinary members.
 * Otherwise each set keeps its own block.
 */
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model {
    public class LeagueSerialization : BlockSerialization<League, LeagueBlock> {
        const int Signature = 0x71F00FC8;
        public const int Version = 1;
        readonly bool _mangled;

        public LeagueSerialization(LogMaker.Factory logFactory, bool onlyLatest, bool mangled)
            : base(logFactory, Signature, Version, onlyLatest) {
            _mangled = mangled;
            BlockHandler(LeagueBlock.Members, WriteMembers, ReadMembers);
            BlockHandler(LeagueBlock.OldRatings, WriteOldRatings, ReadOldRatings);
            BlockHandler(LeagueBlock.Info, WriteInfo, ReadInfo);
            BlockHandler(LeagueBlock.FakeMembers, WriteFakeMembers, ReadFakeMembers);
        }

        void ReadMembers(League league, int block, int version, ByteReader reader) {
            var cnt = reader.Read7BitEncodedInt();
            for (var i = 0; i != cnt; i++) {
                var user = reader.ReadLeagueMember();
                // AddMember overwrites by id and skips the limit, so every stored entry, including
                // fakes folded in by a mangled write, becomes a real member.
                league.AddMember(user);
            }
        }

        bool WriteMembers(League league, int block, ByteWriter writer) {
            // The count must include the fakes in mangled mode, because they follow the real
            // members in the same block.
            writer.Write7BitEncodedInt(league.Members.Count + (_mangled ? league.FakeMembers.Count : 0));
            foreach (var user in league.Members.Values)
                writer.WriteLeagueMember(user); 
            if (_mangled)
                foreach (var user in league.FakeMembers.Values)
                    writer.WriteLeagueMember(user);
            return true;
        }

        void ReadFakeMembers(League league, int block, int version, ByteReader reader) {
            var cnt = reader.Read7BitEncodedInt();
            for (var i = 0; i != cnt; i++) {
                var user = reader.ReadLeagueMember();
                // Fakes go straight into the dictionary, bypassing the limit check in UpdateFake.
                league.FakeMembers[user.Id] = user;
            }
        }

        bool WriteFakeMembers(League league, int block, ByteWriter writer) {
            // Returns false and writes nothing, because in mangled mode the fakes were already
            // written into the members block.
            if (_mangled)
                return false;
            writer.Write7BitEncodedInt(league.FakeMembers.Count);
            foreach (var user in league.FakeMembers.Values)
                writer.WriteLeagueMember(user);
            return true;
        }

        void ReadOldRatings(League league, int block, int version, ByteReader reader) {
            var cnt = reader.Read7BitEncodedInt();
            // Pre-sizes the list for the count about to be read; entries are appended as (id,
            // rating) pairs.
            league.OldRatings.Capacity = cnt;
            for (var i = 0; i != cnt; i++) {
                var user = reader.ReadObjectId();
                var rating = reader.Read7BitEncodedInt();
                league.OldRatings.Add(new KeyValuePair<ObjectId, int>(user, rating));
            }
        }

        bool WriteOldRatings(League league, int block, ByteWriter writer) {
            writer.Write7BitEncodedInt(league.OldRatings.Count);
            foreach (var kvp in league.OldRatings) {
                writer.WriteObjectId(kvp.Key);
                writer.Write7BitEncodedInt(kvp.Value);
            }
            return true;
        }

        void ReadInfo(League league, int block, int version, ByteReader reader) {
            // Only the round is stored; Season is derived from it.
            league.Round = reader.Read7BitEncodedInt();
        }

        bool WriteInfo(League league, int block, ByteWriter writer) {
            writer.Write7BitEncodedInt(league.Round);
            return true;
        }
    }
}
