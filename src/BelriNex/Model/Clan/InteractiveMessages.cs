/*
 * Keeps a clan's pending help requests and gift offers, each keyed by a message id, and marks
 * block 3 of the supplied modified-blocks tracker after changes made through the public methods. A
 * help request goes through Lock and then either Release or Commit, and HelpRequest does the
 * per-request bookkeeping. Commit drops a request once Used reaches Total. Each user can take a
 * gift once, and the gift is dropped when nothing is left. RemoveOld prunes entries whose stored
 * message has no data. The internal Add overloads and Get methods load and expose the dictionaries
 * without marking a change.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using BelriNex.Model.User;

namespace BelriNex.Model.Clan
{
    public class InteractiveMessages
    { 
        private readonly Dictionary<long, HelpRequest> _helpRequests = new Dictionary<long, HelpRequest>();
        private readonly Dictionary<long, Gifts> _gifts = new Dictionary<long, Gifts>();
        private readonly ModifiedBlocksBase _modified;

        public InteractiveMessages(ModifiedBlocksBase modified)
        {
            _modified = modified;
        }

        /// <summary>
        /// Removes the id from both dictionaries and marks a change even when neither dictionary
        /// held it.
        /// </summary>
        public void Remove(long id)
        {
            _helpRequests.Remove(id);
            _gifts.Remove(id);
            Modified();
        }

        public void AddHelpRequest(
            long id,
            ObjectId user,
            int total,
            int used)
        {
            // Dictionary.Add throws ArgumentException if the id is already present; the same holds
            // in AddGift and in both internal Add overloads.
            _helpRequests.Add(id, new HelpRequest(id, user, total, used));
            Modified();
        }

        public void AddGift(
            long id,
            int total,
            int gems)
        {
            _gifts.Add(id, new Gifts {Id = id, Total = total, Gems = gems});
            Modified();
        }

        /// <summary>
        /// On success, returns the request's target with Success and marks a change. Otherwise it
        /// returns ObjectId.None with the error from HelpRequest.Lock, or NoSuchRequest when the id
        /// is unknown.
        /// </summary>
        public KeyValuePair<ObjectId, ClanReply> Lock(ObjectId user, long id, int weight)
        {
            HelpRequest help;
            ClanReply errCode;
            if(_helpRequests.TryGetValue(id, out help))
            {
                errCode = help.Lock(user, weight);
                if(errCode == ClanReply.Success)
                {
                    Modified();
                    return new KeyValuePair<ObjectId, ClanReply>(help.Target, errCode);
                }
            }
            else
                errCode = ClanReply.NoSuchRequest;
            return new KeyValuePair<ObjectId, ClanReply>(ObjectId.None, errCode);
        }

        /// <summary>
        /// An unknown id is ignored and marks nothing.
        /// </summary>
        public void Release(ObjectId user, long id, int weight)
        {
            HelpRequest help;
            if(_helpRequests.TryGetValue(id, out help))
            {
                help.Release(user, weight);
                Modified();
            }
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise it returns the updated request, even when that
        /// request has just been removed because Used is now at least Total.
        /// </summary>
        public HelpRequest Commit(ObjectId user, long id, int weight)
        {
            HelpRequest help;
            if(_helpRequests.TryGetValue(id, out help))
            {
                help.Commit(weight);
                if(help.Used >= help.Total)
                {
                    _helpRequests.Remove(id);
                }
                Modified();
            }
            return help;
        }

        /// <summary>
        /// errCode stays 0 with a null result when no gift has this id. It is -1 with null when the
        /// user already received the gift. A gift whose Left drops to 0 or below after this
        /// receiver is added is removed, but it is still returned.
        /// </summary>
        public Gifts TakeGift(ObjectId user, long id, out int errCode)
        {
            errCode = 0;
            Gifts ret;
            if(_gifts.TryGetValue(id, out ret))
            {
                if(ret.Receivers.Contains(user))
                {
                    errCode = -1;
                    return null;
                }
                ret.Receivers.Add(user);
                if(ret.Left <= 0)
                {
                    _gifts.Remove(id);
                }
                Modified();
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Dictionary.Values is a live view, so later adds and removals show through it.
        /// </summary>
        internal ICollection<HelpRequest> GetHelps()
        {
            return _helpRequests.Values;
        }

        internal ICollection<Gifts> GetGifts()
        {
            return _gifts.Values;
        }

        /// <summary>
        /// Unlike AddHelpRequest, this does not mark a change.
        /// </summary>
        internal void Add(HelpRequest request)
        {
            _helpRequests.Add(request.Id, request);
        }

        internal void Add(Gifts gift)
        {
            _gifts.Add(gift.Id, gift);
        }

        private void Modified()
        {
            _modified.Set(3);
        }

        /// <summary>
        /// Select is deferred, so the pairs reflect the dictionary at the time of enumeration, not
        /// at the time of the call.
        /// </summary>
        public IEnumerable<KeyValuePair<long, int>> ShortHelp()
        {
            return _helpRequests.Select(request => new KeyValuePair<long, int>(request.Key, request.Value.Used));
        }

        public IEnumerable<KeyValuePair<long, int>> ShortGifts()
        {
            return _gifts.Select(g => new KeyValuePair<long, int>(g.Key, g.Value.Left));
        }

        /// <summary>
        /// Drops every help request and gift whose id maps to a StoredMessage with null Data. Keys
        /// are collected first because removing from a Dictionary while enumerating its Keys throws
        /// InvalidOperationException.
        /// </summary>
        public void RemoveOld(System.Func<long, StoredMessage> message)
        {
            List<long> toRemove = null;
            foreach(long key in _helpRequests.Keys)
            {
                StoredMessage info = message(key);
                if(info.Data == null)
                {
                    if(toRemove == null)
                        toRemove = new List<long>();
                    toRemove.Add(key);
                }
            }
            if(toRemove != null)
            {
                foreach(long key in toRemove)
                {
                    _helpRequests.Remove(key);
                }
                // The list is cleared so the gift pass can reuse it. It stays non-null, so
                // whenever a help request was removed, the gift block below also calls Modified,
                // even if no gift is removed.
                toRemove.Clear();
                Modified();
            }

            foreach(long key in _gifts.Keys)
            {
                StoredMessage info = message(key);
                if(info.Data == null)
                {
                    if(toRemove == null)
                        toRemove = new List<long>();
                    toRemove.Add(key);
                }
            }
            if(toRemove != null)
            {
                foreach(long key in toRemove)
                {
                    _gifts.Remove(key);
                }
                Modified();
            }
        }
    }
}
