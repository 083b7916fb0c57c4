/*
 * Keeps one clan's state in memory: members keyed by user id, a running rating total and
 * activity-point total, a ring buffer of recent chat messages, options and war status. Mutating
 * methods adjust the totals by deltas and mark numbered blocks in Modified, so the
 * ClanSerialization passed to the constructor can persist only the parts that changed. Rating
 * stays equal to the sum of member ratings, and Points to the sum of member Points(now), through
 * AddMember, DoRemove, Donation, Login and MemberDataChanged. Listeners learn of changes through
 * PointsChanged, RankChanged, MemberChanged and MemberRemoved. A new clan is constructed and then
 * given its leader through Init; the internal AddMember and PutChatMessage fill in stored members
 * and messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using Model.Types;

namespace BelriNex.Model.Clan
{
    public class Clan : IObject
    {
        /// <summary>
        /// The 128 chat slots are split into 16 chunks of 8. Each chunk is its own modified block,
        /// so a new message marks only one chunk dirty.
        /// </summary>
        private const int ChatCapacity = 128;
        private const int ChatChunks = 16;
        private const int ChatChunkSize = ChatCapacity / ChatChunks;

        public const int MinNameLength = 3;
        public const int MaxNameLength = 15;
        public const int MaxDescriptionLength = 100;
        public const int MaxMailLength = 2000;
        public const int MembersMaxCount = 50;

        public const int IconColors = 15;
        public const int IconShapes = 7;
        public const int IconPatterns = 16;

        /// <summary>
        /// A flat list read two entries at a time, where each pair of color indices is one allowed
        /// icon color combination; RandIcon only ever starts reading at an even index.
        /// </summary>
        public static readonly int[] IconColorPairs = new[]
                {
                        0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 0, 6, 0, 7, 0, 8, 0, 9, 0, 10, 0, 11, 0, 12, 0, 13,
                        0, 14,
                        1, 2, 1, 3, 1, 4, 1, 5, 1, 6, 1, 7, 1, 8, 1, 9, 1, 11, 1, 14,
                        2, 3, 2, 4, 2, 5, 2, 6, 2, 7, 2, 8, 2, 9, 2, 10, 2, 11, 2, 12, 2, 13,
                        3, 4, 3, 5, 3, 6, 3, 9, 3, 11, 3, 13,
                        4, 6, 4, 7, 4, 8, 4, 11, 4, 12, 4, 13, 4, 14,
                        5, 6, 5, 7, 5, 8, 5, 11, 5, 12, 5, 13, 5, 14,
                        6, 7, 6, 8, 6, 9, 6, 10, 6, 11, 6, 12, 6, 13, 6, 14,
                        7, 9, 7, 10, 7, 11, 7, 12, 7, 13,
                        8, 9, 8, 10, 8, 11, 8, 13, 8, 14,
                        9, 10, 9, 11, 9, 12, 9, 13,
                        10, 11, 10, 12, 10, 13,
                        11, 12, 11, 13, 11, 14,
                        12, 14,
                        13, 14
                };

        /// <summary>
        /// Packs a random icon into one int: byte 0 is the pair's second color, byte 1 its first
        /// color, byte 2 the pattern and byte 3 the shape, which is the layout ClanOptions.Check
        /// unpacks. Example: pair 0 (colors 0 and 1), pattern 3 and shape 2 give 1 + (0 &lt;&lt; 8)
        /// + (3 &lt;&lt; 16) + (2 &lt;&lt; 24) = 33751041.
        /// </summary>
        public static int RandIcon()
        {
            // Picks a pair number and doubles it, so pair and pair + 1 always address the same two
            // colors.
            var pair = global::Common.Nexus.Random.Next(IconColorPairs.Length/2)*2;
            return IconColorPairs[pair + 1] + (IconColorPairs[pair] << 8) + ((global::Common.Nexus.Random.Next(IconPatterns)) << 16) + ((global::Common.Nexus.Random.Next(IconShapes)) << 24);
        }

        public const int MaxRequestHelpMessage = 50;

        /// <summary>
        /// Chunks are allocated lazily by DoPutChatMessage and stay null until a message lands in
        /// them.
        /// </summary>
        private readonly StoredMessage[][] _chat = new StoredMessage[ChatChunks][];
        private readonly Dictionary<ObjectId, ClanMember> _members = new Dictionary<ObjectId, ClanMember>();
        /// <summary>
        /// Highest chat id assigned or loaded so far; ids start at 1, so 0 means no messages.
        /// </summary>
        private long _lastChatMessage;

        public Dictionary<ObjectId, int> WarPoints = new Dictionary<ObjectId, int>();

        public readonly ClanWarStatus War = new ClanWarStatus();
        public readonly InteractiveMessages InteractiveMessages;


        /// <summary>
        /// War and InteractiveMessages get this clan's Modified tracker, so their changes mark
        /// blocks of this clan. Options stays empty until Init or the loader replaces it.
        /// </summary>
        public Clan(ClanSerialization serialization)
        {
            Modified = new ModifiedBlocks<Clan>(this, serialization);
            War.Setup(Modified);
            Options = new ClanOptions();
            InteractiveMessages = new InteractiveMessages(Modified);
        }

        public ModifiedBlocks<Clan> Modified { get; private set; }

        public ClanOptions Options { get; internal set; }

        public ICollection<ClanMember> Members{get{return _members.Values;}}

        public int Rating { get; internal set; }

        /// <summary>
        /// Lowest id that can still be in the ring buffer. Example: with last id 200 it is 200 -
        /// 128 + 1 = 73, so ids 73 to 200 fill the 128 slots; with fewer than 128 messages it
        /// clamps to 0.
        /// </summary>
        public long FirstChatMessage
        {
            get { return Math.Max(_lastChatMessage - ChatCapacity + 1, 0); }
        }

        public long Exp { get; internal set; }

        private int _points;

        /// <summary>
        /// Every change through this setter raises PointsChanged. AddMember's loading path writes
        /// _points directly, so that path raises no event.
        /// </summary>
        public int Points
        {
            get { return _points; }
            set
            {
                _points = value;
                if (PointsChanged != null)
                {
                    PointsChanged();
                }
            }
        }

        internal DateTime LastLeaderEnterInternal;
        /// <summary>
        /// Login writes the backing field instead, so that it can raise PointsChanged at most once
        /// per login.
        /// </summary>
        public DateTime LastLeaderEnter
        {
            get { return LastLeaderEnterInternal; }
            set
            {
                LastLeaderEnterInternal = value;
                if (PointsChanged != null)
                {
                    PointsChanged();
                }
            }
        }
        
        internal int LeaderLanguageInternal;

        public int LeaderLanguage
        {
            get { return LeaderLanguageInternal; } 
            set
            {
                // Setting the same language again raises no event.
                if (LeaderLanguageInternal == value)
                {
                    return;
                }
                LeaderLanguageInternal = value;
                if (PointsChanged != null)
                {
                    PointsChanged();
                }
            }
        }

        public event Action PointsChanged;
        public event Action<ClanMember, ClanRank, ObjectId> RankChanged;
        public event Action<ClanMember> MemberChanged;
        public event Action<ObjectId> MemberRemoved;

        /// <summary>
        /// Meant for a freshly constructed clan, where the leader becomes the only member. A new
        /// ClanMember has no logins and no donations, so its Points(now) is 0 and the points total
        /// needs no update here.
        /// </summary>
        public void Init(ClanData data)
        {
            Options = data.Options;
            _members[data.Leader] = new ClanMember(data.Leader, ClanRank.Leader, data.LeaderData, DateTime.UtcNow);
            Rating = data.LeaderData.Rating;
            LastLeaderEnterInternal = DateTime.UtcNow;
            LeaderLanguageInternal = data.LeaderLanguage;
        }

        public ClanInfo CreateInfo(ObjectId id)
        {
            return new ClanInfo(id, Options, _members.Count, War.League);
        }

        /// <summary>
        /// Takes a copy of the keys first, because DoRemove removes entries from _members during
        /// the loop. Each removal subtracts that member's rating and points and raises
        /// MemberRemoved.
        /// </summary>
        public void Reset()
        {
            var ids = _members.Keys.ToArray();
            foreach (var id in ids)
            {
                ClanMember member;
                if (_members.TryGetValue(id, out member))
                {
                    DoRemove(member);
                }
            }
        }

        /// <summary>
        /// Scans all members and returns the first one with Leader rank, or ObjectId.None if no
        /// member has it.
        /// </summary>
        public ObjectId Leader
        {
            get
            {
                foreach (var member in _members.Values)
                {
                    if (member.Rank == ClanRank.Leader)
                    {
                        return member.User;
                    }
                }
                return ObjectId.None;
            }
        }

        public ClanMember Member(ObjectId id)
        {
            return _members.GetOrDefault(id, null);
        }

        /// <summary>
        /// Leaving is allowed for any member; removing someone else needs
        /// ClanPermissions.CanRemove. If the victim is the leader, another member is promoted
        /// first, so the clan keeps a leader. If the caller is not a member, the reply is
        /// NoSuchMember for self-removal and Denied otherwise.
        /// </summary>
        public ClanReply RemoveMember(ObjectId who, ObjectId victim)
        {
            ClanMember member, killed;
            if (_members.TryGetValue(who, out member))
            {
                if (_members.TryGetValue(victim, out killed))
                {
                    if (who == victim || ClanPermissions.CanRemove(member.Rank, killed.Rank))
                    {
                        if (killed.Rank == ClanRank.Leader)
                        {
                            ClanMember newLeader = null;
                            foreach (var pair in _members)
                            {
                                if (pair.Key != victim)
                                {
                                    // The comparison uses the enum's numeric order, and strict <
                                    // keeps the first member found when ranks tie, which follows
                                    // the Dictionary's enumeration order.
                                    if (newLeader == null || pair.Value.Rank < newLeader.Rank)
                                    {
                                        newLeader = pair.Value;
                                    }
                                }
                            }
                            if (newLeader != null)
                            {
                                var oldRank = newLeader.Rank;
                                // MemberChanged is not raised for the promoted member, but
                                // DoRemove below still marks the Members block.
                                newLeader.Rank = ClanRank.Leader;
                                if (RankChanged != null)
                                {
                                    RankChanged(newLeader, oldRank, who);
                                }
                            }
                        }
                        DoRemove(killed);
                        return ClanReply.Success;
                    }
                    return ClanReply.Denied;
                }
                return ClanReply.NoSuchMember;
            }
            return who == victim ? ClanReply.NoSuchMember : ClanReply.Denied;
        }

        /// <summary>
        /// Needs two checks to pass: CanChangeRank on the target's current rank and CanAssignRank
        /// on the new rank. oldRank comes back as Newbie when the target is not found. When a
        /// leader hands over Leader, the leader becomes ViceLeader, and RankChanged fires for the
        /// target before it fires for the leader.
        /// </summary>
        public ClanReply ChangeRank(ObjectId who, ObjectId victim, ClanRank rank, out ClanRank oldRank)
        {
            oldRank = ClanRank.Newbie;
            ClanMember member, changed;
            if (_members.TryGetValue(who, out member))
            {
                if (_members.TryGetValue(victim, out changed))
                {
                    oldRank = changed.Rank;
                    if (ClanPermissions.CanChangeRank(member.Rank, changed.Rank) 
                        && ClanPermissions.CanAssignRank(member.Rank, rank))
                    {
                        changed.Rank = rank;
                        MemberModified(changed);
                        if (RankChanged != null)
                        {
                            RankChanged(changed, oldRank, who);
                        }
                        if (rank == ClanRank.Leader && member.Rank == ClanRank.Leader)
                        {
                            member.Rank = ClanRank.ViceLeader;
                            MemberModified(member);
                            if (RankChanged != null)
                            {
                                RankChanged(member, ClanRank.Leader, who);
                            }
                        }
                        return ClanReply.Success;
                    }
                    return ClanReply.Denied;
                }
                return ClanReply.NoSuchMember;
            }
            return ClanReply.Denied;
        }

        /// <summary>
        /// Members that are not found are ignored. A rating change is applied to the clan total as
        /// a delta; for example, a clan rating of 1000 and a member going from 200 to 250 gives
        /// 1050. Level and HqLevel do not touch any total.
        /// </summary>
        public void MemberDataChanged(ObjectId id, MemberData data)
        {
            ClanMember member;
            if (_members.TryGetValue(id, out member))
            {
                var modified = false;
                if (data.Rating != member.Rating)
                {
                    Rating += data.Rating - member.Rating;
                    member.Rating = data.Rating;
                    modified = true;
                }
                if (data.Level != member.Level)
                {
                    member.Level = data.Level;
                    modified = true;
                }
                if (data.HqLevel != member.HqLevel)
                {
                    member.HqLevel = data.HqLevel;
                    modified = true;
                }
                if (modified)
                {
                    MemberModified(member);
                }
            }
        }

        /// <summary>
        /// Donated is part of Points(now), so the donator's points are taken before and after the
        /// change and the clan total moves by the difference. Received does not count toward
        /// points. Either id may be missing; only the members that are found get updated.
        /// </summary>
        public void Donation(ObjectId donator, ObjectId receiver, int weight)
        {
            ClanMember member;
            if (_members.TryGetValue(donator, out member))
            {
                var now = DateTime.UtcNow;
                var oldPoints = member.Points(now);
                member.Donated += weight;
                MemberModified(member);
                UpdatePoints(member, oldPoints, now);
            }
            if (_members.TryGetValue(receiver, out member))
            {
                member.Received += weight;
                MemberModified(member);
            }
        }

        /// <summary>
        /// Only checks whether an invite is allowed; nobody is added. The checks run in order: the
        /// caller's permission, then whether the target is already a member, then capacity.
        /// </summary>
        public ClanReply Invite(ObjectId who, ObjectId victim)
        {
            ClanMember info;
            if (_members.TryGetValue(who, out info) && ClanPermissions.CanInvite(info.Rank))
            {
                if (_members.ContainsKey(victim))
                {
                    return ClanReply.AlreadyMember;
                }
                if (_members.Count >= MembersMaxCount)
                {
                    return ClanReply.NoSpace;
                }
                return ClanReply.Success;
            }
            return ClanReply.Denied;
        }

        /// <summary>
        /// The checks run in order: the clan is not empty, has room, the rating floor (only when
        /// there is no invitor), then for closed clans an invitor who is a current member. New
        /// members always join as Newbie. Because AddMember runs with updatePoints set,
        /// PointsChanged fires if the newcomer already has points.
        /// </summary>
        public KeyValuePair<ClanReply, ClanRank> Join(ObjectId user, MemberData data, ObjectId invitor)
        {
            if (Members.Count == 0)
            {
                return JoinReply(ClanReply.EmptyClan);
            }
            if (Members.Count >= MembersMaxCount)
            {
                return JoinReply(ClanReply.NoSpace);
            }
            if (invitor.Empty && data.Rating < Options.MinRating)
            {
                return JoinReply(ClanReply.LowRating);
            }
            if (!Options.Open)
            {
                if (invitor.Valid)
                {
                    if (Members.All(member => member.User != invitor))
                    {
                        return JoinReply(ClanReply.NoSuchMember);
                    }
                }
                else
                {
                    return JoinReply(ClanReply.InvitationRequired);
                }
            }
            var reply = JoinReply(ClanReply.Success);
            var now = DateTime.UtcNow;
            var member = new ClanMember(user, reply.Value, data, now);
            AddMember(member, true, now);
            MemberModified(member);
            return reply;
        }

        public ClanReply CanSendMail(ObjectId user)
        {
            ClanMember member;
            if(_members.TryGetValue(user, out member) && ClanPermissions.CanSendMail(member.Rank))
            {
                return ClanReply.Success;
            }
            return ClanReply.Denied;
        }

        /// <summary>
        /// With updatePoints set, the member's points go through the Points setter and raise
        /// PointsChanged. Without it they are added to the field silently, which is the path used
        /// when loading many members.
        /// </summary>
        internal void AddMember(ClanMember member, bool updatePoints, DateTime now)
        {
            _members[member.User] = member;
            Rating += member.Rating;
            SetModified(ClanBlock.Members);
            if (updatePoints)
            {
                UpdatePoints(member, 0, now);
            }
            else
            {
                _points += member.Points(now);
            }
        }

        /// <summary>
        /// The id is pre-incremented, so the first message gets id 1. It overwrites whatever slot
        /// that id maps to, and the chunk block is found by offset from ChatChunk0, which relies on
        /// the chunk blocks being consecutive in ClanBlock.
        /// </summary>
        public StoredMessage AddChatMessage(StoredMessage message)
        {
            message.Id = ++_lastChatMessage;
            var chunk = DoPutChatMessage(message);
            SetModified(ClanBlock.ChatChunk0 + chunk);
            return message;
        }

        /// <summary>
        /// Yields in slot order, not id order, and skips slots with id 0, which are empty or
        /// deleted. Example: after 130 messages, chunk 0 holds ids 128, 129, 130, 3, 4, 5, 6, 7.
        /// </summary>
        public IEnumerable<StoredMessage> ChatMessages()
        {
            foreach (var chunk in _chat)
            {
                if (chunk != null)
                {
                    foreach (var message in chunk)
                    {
                        if (message.Id != 0)
                        {
                            yield return message;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The id check guards against a slot that a newer message has taken over; in that case, or
        /// for an unallocated chunk, the default message comes back.
        /// </summary>
        public StoredMessage Message(long id)
        {
            var chunk = _chat[ChatChunk(id)];
            if (chunk != null)
            {
                var index = id % ChatChunkSize;
                if (chunk[index].Id == id)
                {
                    return chunk[index];
                }
            }
            return default(StoredMessage);
        }

        /// <summary>
        /// The message is stored only if its slot still holds the same id; otherwise the call has
        /// no effect.
        /// </summary>
        public void ReplaceMessage(StoredMessage message)
        {
            var id = message.Id;
            var chunkIndex = ChatChunk(id);
            var chunk = _chat[chunkIndex];
            if (chunk != null)
            {
                var index = (int)(id%ChatChunkSize);
                if (chunk[index].Id == id)
                {
                    chunk[index] = message;
                    SetModified(ClanBlock.ChatChunk0 + chunkIndex);
                }
            }
        }

        /// <summary>
        /// A deleted slot is reset to the default message, whose id of 0 makes ChatMessages skip
        /// it.
        /// </summary>
        public void DeleteMessage(long id)
        {
            var chunkIndex = ChatChunk(id);
            var chunk = _chat[chunkIndex];
            if (chunk != null)
            {
                var index = id%ChatChunkSize;
                if (chunk[index].Id == id)
                {
                    chunk[index] = default(StoredMessage);
                }
                SetModified(ClanBlock.ChatChunk0 + chunkIndex);
            }
        }

        /// <summary>
        /// With noCheck set, the rank requirement is skipped, but the caller must still be a
        /// member. Only the listed fields are copied, so Name and Country keep their current
        /// values, and the new options are not passed through Check.
        /// </summary>
        public ClanReply ChangeOptions(ObjectId user, ClanOptions options, bool noCheck)
        {
            ClanMember member;
            if (!_members.TryGetValue(user, out member))
            {
                return ClanReply.NoSuchMember;
            }
            if(!noCheck && member.Rank != ClanRank.Leader && member.Rank != ClanRank.ViceLeader)
            {
                return ClanReply.Denied;
            }
            Options.Description = options.Description;
            Options.Icon = options.Icon;
            Options.Open = options.Open;
            Options.ShowDescription = options.ShowDescription;
            Options.MinRating = options.MinRating;
            Options.War = options.War;
            SetModified(ClanBlock.Info);
            return ClanReply.Success;
        }

        /// <summary>
        /// Records the login and, for the leader, the entry time and language. PointsChanged fires
        /// at most once: through the Points setter when the member's points changed, otherwise
        /// explicitly for a leader login.
        /// </summary>
        public void Login(ObjectId user, int language)
        {
            ClanMember member;
            if(_members.TryGetValue(user, out member))
            {
                var now = DateTime.UtcNow;
                var oldPoints = member.Points(now);
                member.Login(now);
                SetModified(ClanBlock.Members);
                var leaderEnter = false;
                if(member.Rank == ClanRank.Leader)
                {
                    LastLeaderEnterInternal = now;
                    LeaderLanguageInternal = language;
                    leaderEnter = true;
                }
                if (!UpdatePoints(member, oldPoints, now))
                {
                    if(leaderEnter && PointsChanged != null)
                    {
                        PointsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Example: warPlace 1 with 10 points adds (6 - 1) * 10 = 50 exp; place 6 adds nothing, and
        /// a place above 6 subtracts. The war flag is cleared before War.Add runs, and never when
        /// debug is set.
        /// </summary>
        public void WarCompleted(int globalPlace, int warPlace, int points, bool debug)
        {
            Exp += (6 - warPlace)*points;
            
            //set ClanOption to not war if loose all war on prev and current
            if(points <= 0 && War.PrevPoints <= 0 && !debug)
            {
                Options.War = false;
            }

            War.Add(warPlace, points);
            War.SetPlace(globalPlace);
            Modified.Set(1);
        }

        /// <summary>
        /// The current war id, if valid, moves into PastWars, which keeps the most recent 7 by
        /// dropping from the front. Points are cleared until SetWarPoints supplies them for the new
        /// id.
        /// </summary>
        public void SetWar(ObjectId war, DateTime end)
        {
            if (War.Id.Valid)
            {
                War.PastWars.Add(War.Id);
                while (War.PastWars.Count > 7)
                {
                    War.PastWars.RemoveAt(0);
                }
            }
            War.Id = war;
            War.End = end;
            War.Points = null;
            SetModified(ClanBlock.War);
        }

        /// <summary>
        /// Points for any war other than the current one are rejected with false.
        /// </summary>
        public bool SetWarPoints(ObjectId war, int[] points)
        {
            if (war != War.Id)
            {
                return false;
            }
            War.Points = points;
            SetModified(ClanBlock.War);
            return true;
        }

        public int ClanWarWinRating()
        {
            return War.CurrentWinRating();
        }

        /// <summary>
        /// An empty clan returns 0 before the division. Example: levels 10 and 11 average to 10 in
        /// integer division, 2^0.2 is about 1.149, and a win rating of 500 gives a factor of 1.1,
        /// so 10 * 10 * 1.149 * 1.1 truncates to 126.
        /// </summary>
        public int ClanWarRating()
        {
            if (Members.Count == 0)
                return 0;

            var level = 0;
            foreach (var member in Members)
            {
                level += member.Level;
            }
            level /= Members.Count;
            return (int)(10 * level * Math.Pow(Members.Count, 0.2) * (1 + (ClanWarWinRating() / 1000.0) * 0.2));
        }


        /// <summary>
        /// Applies the member's point delta through the setter and reports whether anything
        /// changed, which Login uses to avoid raising PointsChanged twice.
        /// </summary>
        private bool UpdatePoints(ClanMember member, int oldPoints, DateTime now)
        {
            var newPoints = member.Points(now);
            if (oldPoints != newPoints)
            {
                Points += newPoints - oldPoints;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places a stored message under its existing id and raises _lastChatMessage to at least
        /// that id, so new ids continue after loaded ones.
        /// </summary>
        internal void PutChatMessage(StoredMessage message)
        {
            DoPutChatMessage(message);
            _lastChatMessage = Math.Max(message.Id, _lastChatMessage);
        }

        /// <summary>
        /// An id maps to chunk (id / 8) % 16 and slot id % 8. Example: id 45 goes to chunk 5, slot
        /// 5; id 173 maps to the same place and overwrites it, exactly 128 ids later.
        /// </summary>
        private int DoPutChatMessage(StoredMessage message)
        {
            var chunkIndex = ChatChunk(message.Id);
            var chunk = _chat[chunkIndex];
            if (chunk == null)
            {
                chunk = _chat[chunkIndex] = new StoredMessage[ChatChunkSize];
            }
            chunk[message.Id%ChatChunkSize] = message;
            return chunkIndex;
        }

        /// <summary>
        /// Returns the stored array itself, which is null if that chunk was never written.
        /// </summary>
        internal StoredMessage[] ChatMessages(int chunk)
        {
            return _chat[chunk];
        }

        private static int ChatChunk(long id)
        {
            return (int)((id/ChatChunkSize)%ChatChunks);
        }

        private void SetModified(ClanBlock block)
        {
            Modified.Set((int)block);
        }

        private static KeyValuePair<ClanReply, ClanRank> JoinReply(ClanReply reply)
        {
            return new KeyValuePair<ClanReply, ClanRank>(reply, ClanRank.Newbie);
        }


        private void MemberModified(ClanMember member)
        {
            SetModified(ClanBlock.Members);
            if(MemberChanged != null)
            {
                MemberChanged(member);
            }
        }
        
        /// <summary>
        /// Subtracts this member's rating and current points from the clan totals before removing
        /// the entry. The points go through the setter, so PointsChanged fires.
        /// </summary>
        private void DoRemove(ClanMember member)
        {
            Rating -= member.Rating;
            Points -= member.Points(DateTime.UtcNow);
            _members.Remove(member.User);
            SetModified(ClanBlock.Members);
            if (MemberRemoved != null)
            {
                MemberRemoved(member.User);
            }
        }
    }
}
