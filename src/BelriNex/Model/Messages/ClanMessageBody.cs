/*
 * Message bodies for clan events, each carrying the clan id plus event details. MentionedObjects
 * lists the ids a message refers to, and subclasses add one extra object through the
 * AnotherMentionedObject hook. ToString gives a brace-delimited text form.
 */
using System.Collections.Generic;
using Common.Nexus;
using Model.Messages;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
    public class ClanMessageBody : IMessageBody
    {
        public ObjectId Clan;

        public ClanMessageBody(ObjectId clan)
        {
            Clan = clan;
        }

        /// <summary>
        /// Subclasses return the extra referenced object, or null for none. The base mentions only
        /// the clan.
        /// </summary>
        protected virtual FullObjectId? AnotherMentionedObject()
        {
            return null;
        }

        /// <summary>
        /// Yields the extra object first, then the clan as a clan id. Empty ids are skipped, so the
        /// sequence can be empty.
        /// </summary>
        public IEnumerable<FullObjectId> MentionedObjects()
        {
            var otherObject = AnotherMentionedObject();
            if (otherObject != null)
                yield return otherObject.Value;
            if (!Clan.Empty)
                yield return Clan.Clan();
        }

        public override string ToString()
        {
            return Clan.ToString();
        }
    }

    public class ClanMessageBodyWithWho : ClanMessageBody
    {
        public ObjectId Who;

        public ClanMessageBodyWithWho(ObjectId clan, ObjectId who)
            : base(clan)
        {
            Who = who;
        }

        /// <summary>
        /// An empty Who adds nothing. Otherwise Who is mentioned as a user id.
        /// </summary>
        protected override FullObjectId? AnotherMentionedObject()
        {
            return Who.Empty ? (FullObjectId?) null : Who.User();
        }

        public override string ToString()
        {
            // Doubled braces are literal braces in string.Format.
            return string.Format("{{Clan: {0}, Who: {1}}}", Clan, Who);
        }
    }

    public class ChangeRankMessageBody : ClanMessageBody
    {
        public ObjectId Who;
        public ClanRank Rank;
        public ClanRank OldRank;
        
        public ChangeRankMessageBody(ObjectId clan, ObjectId who, ClanRank rank, ClanRank oldRank)
            : base(clan)
        {
            Who = who;
            Rank = rank;
            OldRank = oldRank;
        }

        protected override FullObjectId? AnotherMentionedObject()
        {
            return Who.Empty ? (FullObjectId?)null : Who.User();
        }

        public override string ToString()
        {
            return string.Format("{{Clan: {0}, Who: {1}, Rank: {2}, OldRank: {3}}}", Clan, Who, Rank, OldRank);
        }        
    }

    /// <summary>
    /// Replay reference with the battle, a logic value, config signs and an expiry time. It keeps
    /// the base hook, so only the clan is mentioned, not Battle.
    /// </summary>
    public class ReplayMessageBody : ClanMessageBody
    {
        public ObjectId Battle;
        public readonly int Logic;
        public readonly uint[] ConfigSigns;
        public readonly System.DateTime Expires;

        public ReplayMessageBody(ObjectId clan, ObjectId battle, int logic, uint[] configSigns, System.DateTime expires)
            : base(clan)
        {
            Battle = battle;
            Logic = logic;
            ConfigSigns = configSigns;
            Expires = expires;
        }

        public override string ToString()
        {
            return string.Format("{{Clan: {0}, Battle: {1}, Logic: {2}, ConfigSigns: {3}}}", Clan, Battle, Logic, Output.Enumerable(ConfigSigns));
        }
    }
}
