/*
 * Keeps a size-limited league of real members keyed by id, plus fake members that may only fill
 * the slots real members leave free. When built with top set, a priority queue of (rating, id)
 * entries lets a full league make room by evicting lower-rated members. Rounds count whole days
 * from ZeroTime, and a season spans 14 rounds. Each change marks a numbered block in Modified (1
 * members, 2 old ratings, 3 round, 4 fakes) for the serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model {
    public class League : ICollection<LeagueMember> {
        public const int SeasonDays = 14;
        public static readonly DateTime ZeroTime = new DateTime(2015, 10, 19);

        public readonly ModifiedBlocks<League> Modified;
        internal readonly Dictionary<ObjectId, LeagueMember> Members;
        internal readonly List<KeyValuePair<ObjectId, int>> OldRatings;
        internal readonly Dictionary<ObjectId, LeagueMember> FakeMembers;
        /// <summary>
        /// Created only for top leagues; updates add entries without removing the old ones, so it
        /// can hold removed ids or outdated ratings, which Cleanup skips.
        /// </summary>
        readonly PriorityQueue<int, ObjectId> _lowest;
        readonly int _limit;

        public League(IBlockSerialization<League> serialization, int limit, bool top) {
            _limit = limit;
            if (top)
                _lowest = new PriorityQueue<int, ObjectId>();
            Modified = new ModifiedBlocks<League>(this, serialization);
            Members = new Dictionary<ObjectId, LeagueMember>();
            FakeMembers = new Dictionary<ObjectId, LeagueMember>();
            OldRatings = new List<KeyValuePair<ObjectId, int>>();
        }

        public int Season => Round / SeasonDays;
        public int Round { get; internal set; }

        public int Count => Members.Count;
        public bool IsReadOnly => true;
        public int Limit => _limit;

        public static int CalcSeason(DateTime when) {
            return CalcRound(when)/SeasonDays;
        }
        
        public static int CalcRound(DateTime when) {
            // The cast drops partial days, so 20.9 days after ZeroTime is round 20, which falls in
            // season 1.
            return (int)(when - ZeroTime).TotalDays;
        }

        public static DateTime SeasonEnd(DateTime now) {
            var season = CalcSeason(now);
            // Start of the next season: in season 1 this is ZeroTime plus 14*2 = 28 days.
            return ZeroTime + TimeSpan.FromDays(SeasonDays*(season + 1));
        }

        public ObjectId[] FakeAsArray() {
            return FakeMembers.Keys.ToArray();
        }

        public bool ChangeRound(int round) {
            // The season is captured before Round changes so that crossing into a new season can
            // be detected.
            var currentSeason = Season;
            Round = round;
            Modified.Set(3);
            if (Season != currentSeason) {
                // A new season drops all members, fakes and snapshots and returns true; within a
                // season the current ratings are copied into OldRatings instead.
                Clear();
                return true;
            }
            OldRatings.Clear();
            foreach (var member in Members.Values)
                OldRatings.Add(new KeyValuePair<ObjectId, int>(member.Id, member.Rating));
            Modified.Set(2);
            return false;
        }

        public bool Remove(ObjectId user) {
            if (!Members.Remove(user))
                return false;
            Modified.Set(1);
            return true;
        }

        public bool Update(LeagueMember member) {
            // An existing member can always be updated; a new one needs a free slot or, in a top
            // league, room made by Cleanup.
            var place = Members.ContainsKey(member.Id) || Members.Count < _limit;
            if (!place && _lowest != null) {
                Cleanup(member.Rating);
                place = Members.Count < _limit;
            }
            if (place) {
                Members[member.Id] = member;
                if (_lowest != null)
                    _lowest.Add(member.Rating, member.Id);
                Modified.Set(1);
                // Real members take precedence: when real plus fake exceed the limit, the fake
                // that the dictionary enumerates first is dropped.
                if (Members.Count + FakeMembers.Count > _limit) {
					var toRemove = FakeMembers.Keys.GetEnumerator();
					if (toRemove.MoveNext())
						FakeMembers.Remove(toRemove.Current);
                    Modified.Set(4);
                }
            }
            return place;
        }

        public bool UpdateFake(LeagueMember member) {
            var ok = FakeMembers.ContainsKey(member.Id) || FakeMembers.Count + Members.Count < _limit;
            if (ok) {
                FakeMembers[member.Id] = member;
                Modified.Set(4);
            }
            return ok;
        }

        public bool RemoveFake(ObjectId user) {
            if (!FakeMembers.Remove(user))
                return false;
            Modified.Set(4);
            return true;
        }

        public IEnumerator<LeagueMember> GetEnumerator() {
            return Members.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return Members.Values.GetEnumerator();
        }

        public void Add(LeagueMember item) {
            // Unlike Update and AddMember, this throws on a duplicate id and neither checks the
            // limit nor marks Modified.
            Members.Add(item.Id, item);
            if (_lowest != null)
                _lowest.Add(item.Rating, item.Id);
        }

        public void Clear() {
            Members.Clear();
            FakeMembers.Clear();
            OldRatings.Clear();
            Modified.Reset(true);
            if (_lowest != null)
                _lowest.Clear();
        }
        public bool Contains(LeagueMember item) {
            return Members.ContainsKey(item.Id);
        }

        public void CopyTo(LeagueMember[] array, int arrayIndex) {
            Members.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(LeagueMember item) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Overwrites by id without checking the limit or marking blocks; ReadMembers uses it when
        /// loading.
        /// </summary>
        internal void AddMember(LeagueMember member) {
            Members[member.Id] = member;
            if (_lowest != null)
                _lowest.Add(member.Rating, member.Id);
        }

        void Cleanup(int rating) {
            // Removes members until a slot is free or the entry at Top has a rating at least as
            // high as the incoming one; entries whose member is gone or whose rating has since
            // changed are popped without removing anyone.
            while (Members.Count >= _limit) {
                var top = _lowest.Top;
                if (top.Key >= rating)
                    return;
                _lowest.Pop();
                LeagueMember member;
                if (!Members.TryGetValue(top.Value, out member))
                    continue;
                if (member.Rating != top.Key)
                    continue;
                Remove(member.Id);
            }
        }
    }
}
