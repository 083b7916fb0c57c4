/*
 * Singleton that routes cached and updated user and clan info to labels. It keeps weak references
 * to labels, keyed by user id and by clan id, and prunes entries whose targets are gone whenever a
 * list is walked. It also records which clan each seen user belongs to, so that a clan update can
 * refresh the labels of that clan's known members. The constructor subscribes to Share.Client.Info
 * update events the first time Instance is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;

namespace BelriNex.Unity.Game.Ui 
{
	internal class UserLabelUpdater
	{
		public static readonly UserLabelUpdater Instance = new UserLabelUpdater();

		private readonly IDictionary<ObjectId, List<WeakReference>>	_labels			= new Dictionary<ObjectId, List<WeakReference>>();
		private readonly IDictionary<ObjectId, ObjectId>			_user2Clan		= new Dictionary<ObjectId, ObjectId>();
		private readonly IDictionary<ObjectId, HashSet<ObjectId>>	_clanMembers	= new Dictionary<ObjectId, HashSet<ObjectId>>();
		private readonly IDictionary<ObjectId, List<WeakReference>> _clanLabels		= new Dictionary<ObjectId, List<WeakReference>>();

		private UserLabelUpdater()
		{
			Share.Client.Info.User.Updated += UserUpdated;
			Share.Client.Info.Clan.Updated += ClanUpdated;
		}

		/// <summary>
		/// Empties every map; the event subscriptions made in the constructor stay in place.
		/// </summary>
		public void Clear()
		{
			_clanLabels.Clear();
			_clanMembers.Clear();
			_user2Clan.Clear();
			_labels.Clear();
		}

		internal void Register(ObjectId id, IUserLabel label, ObjectId oldId)
		{
			// Removing before adding means that re-registering the same label under the same id
			// leaves exactly one entry.
			RemoveOld(_labels, label, oldId);

			if(id.Valid)
			{
				AddLabel(_labels, id, label);
				var userInfo = Share.Client.Info.User.Get(id, true);
				if(userInfo.Valid())
					ApplyInfo(label, userInfo);
			}
		}

		internal void RegisterClan(ObjectId id, IUserLabel label, ObjectId oldId)
		{
			RemoveOld(_clanLabels, label, oldId);
			if(id.Valid)
			{
				AddLabel(_clanLabels, id, label);
				var clanInfo = Share.Client.Info.Clan.Get(id, true);
				// Cached clan info is pushed as a clan-only update with default(UserInfo).
				if(clanInfo.Valid())
					label.ShowInfo(default(UserInfo), clanInfo);
			}
		}

		private void AddLabel(IDictionary<ObjectId, List<WeakReference>> labels, ObjectId id, IUserLabel label)
		{
			var labelReference = new WeakReference(label);
			List<WeakReference> list;
			if(!labels.TryGetValue(id, out list))
				labels[id] = list = new List<WeakReference>();
			list.Add(labelReference);
		}

		/// <summary>
		/// Compacts the list in place: i is the write index and keeps live labels other than the
		/// given one. For example, [A, dead, label, B] becomes [A, B]. The key is removed when
		/// nothing is left.
		/// </summary>
		private static void RemoveOld(IDictionary<ObjectId, List<WeakReference>> labels, IUserLabel label, ObjectId oldId)
		{
			List<WeakReference> list;
			if(oldId.Valid && labels.TryGetValue(oldId, out list))
			{
				var i = 0;
				for(var c = 0; c != list.Count; c++)
				{
					var currentLabel = list[c].Target as IUserLabel;
					if(currentLabel != null && currentLabel != label)
					{
						if(i != c) list[i] = list[c];
						i++;
					}
				}
				if(i == 0) labels.Remove(oldId);
				else if(i != list.Count) list.RemoveRange(i, list.Count - i);
			}
		}

		private void ApplyInfo(IUserLabel label, UserInfo info)
		{
			var clan = info.Clan.Valid ? Share.Client.Info.Clan.Get(info.Clan, true) : null;
			label.ShowInfo(info, clan);
			StoreMembership(info);
		}

		/// <summary>
		/// Records the user in the clan's member set and the user-to-clan map, or drops the map
		/// entry for a user with no clan; removal from an old clan's set happens in UserUpdated.
		/// </summary>
		private void StoreMembership(UserInfo info)
		{
			if(info.Clan.Valid)
			{
				var clanMembers = _clanMembers.FindOrAddNew(info.Clan);
				clanMembers.Add(info.Id);
				_user2Clan[info.Id] = info.Clan;
			}
			else _user2Clan.Remove(info.Id);
		}

		private void UserUpdated(ObjectId id, UserInfo info)
		{
			ObjectId oldClanId;
			// The old clan is read before ApplyInfo overwrites _user2Clan through StoreMembership.
			var hadClan = _user2Clan.TryGetValue(id, out oldClanId);

			foreach(var label in Labels(_labels, id))
				ApplyInfo(label, info);

			if(hadClan)
			{
				// When the clan changed, the user leaves the old clan's member set. The membership
				// is then stored again, which also covers a user who has no registered labels.
				if(oldClanId != info.Clan)
				{
					HashSet<ObjectId> clanMember;
					if(oldClanId.Valid && _clanMembers.TryGetValue(oldClanId, out clanMember))
						clanMember.Remove(id);

					StoreMembership(info);
				}
			}
		}

		/// <summary>
		/// Lazy iterator that compacts the list while yielding, so pruning finishes only if the
		/// enumeration runs to the end. Callers whose label callbacks may register labels on the
		/// same dictionary take ToArray first.
		/// </summary>
		private static IEnumerable<IUserLabel> Labels(IDictionary<ObjectId, List<WeakReference>> labels, ObjectId id)
		{
			List<WeakReference> list;
			if(labels.TryGetValue(id, out list))
			{
				var i = 0;
				for(var c = 0; c != list.Count; c++)
				{
					var currentLabel = list[c].Target as IUserLabel;
					if(currentLabel != null)
					{
						if(i != c) list[i] = list[c];
						i++;
						yield return currentLabel;
					}
				}
				if(i == 0) labels.Remove(id);
				else if(i != list.Count) list.RemoveRange(i, list.Count - i);
			}
		}

		private void ClanUpdated(ObjectId id, ClanInfo info)
		{
			HashSet<ObjectId> members;
			if(_clanMembers.TryGetValue(id, out members))
			{
				foreach(var userId in members)
				{
					// ShowInfo may call RegisterClan or the label's own callback, so the labels
					// are copied before any of them are notified.
					foreach(var label in Labels(_labels, userId).ToArray())
					{
						var userInfo = Share.Client.Info.User.Get(userId, true);
						label.ShowInfo(userInfo, info);
					}
				}
			}

			// Labels registered directly on the clan get clan-only updates with default(UserInfo).
			foreach(var label in Labels(_clanLabels, id).ToArray())
				label.ShowInfo(default(UserInfo), info);
		}
	}
}
