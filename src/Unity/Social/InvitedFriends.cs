/*
 * Keeps invited friend ids per platform, persisted in PlayerPrefs as Base64 of concatenated
 * versioned binary records under a key derived from BaseId. The list is loaded lazily into _list
 * on first access, and every AddInvitedFriends call rewrites the whole stored string.
 */
using Common.Nexus;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Social
{
	public static class InvitedFriends
	{
		public struct InvitedFriend
		{
			public SocnetPlatform Platform;
			public string Id;
			public DateTime InvitedDate;

			/// <summary>
			/// Version 1 reads a platform byte, a string id and a date in the order EncodeTo writes
			/// them; any other version leaves Id null and skips all remaining bytes, which
			/// LoadInvitedFriends treats as a corrupt store.
			/// </summary>
			public InvitedFriend(ByteReader r)
			{
				var version = r.ReadUInt8();
				if (version == 1) {
					Platform = (SocnetPlatform)r.ReadUInt8();
					Id = r.ReadString();
					InvitedDate = ByteReaderUtils.ReadDateTime(r);
					return;
				}
				Platform = SocnetPlatform.Undefined;
				Id = null;
				InvitedDate = DateTime.MinValue;
				Debug.LogError("[InvitedFriend] Unknown version=" + version);
				r.Skip(r.Left);
			}

			public InvitedFriend(SocnetPlatform platform, string id, DateTime invitedDate)
			{
				Platform = platform;
				Id = id;
				InvitedDate = invitedDate;
			}

			public void EncodeTo(ByteWriter w)
			{
				const byte Version = 1;
				w.WriteUInt8(Version);
				w.WriteUInt8((byte)Platform);
				w.WriteString(Id);
				ByteWriterUtils.WriteDateTime(w, InvitedDate);
			}

			public override string ToString()
			{
				return string.Format("[Platform: {0}, Id: {1}, InvitedDate: {2}]", Platform, Id, InvitedDate);
			}
		}

		static IList<InvitedFriend> _list;

		public static string BaseId { get; set; }

		public static void AddInvitedFriends(SocnetPlatform platform, string[] ids)
		{
			if (ids == null || ids.Length <= 0)
				return;

			if (_list == null)
				_list = LoadInvitedFriends();

			foreach (var t in ids) {
				// Ids of length 3 or less are skipped, e.g. "abc" but not "abcd"; because each new
				// friend goes into _list at once, Contains also drops repeats within the same ids
				// array.
				if (t == null || t.Length <= 3)
					continue;

				if (Contains(platform, t))
					continue;

				var friend = new InvitedFriend(platform, t, DateTime.UtcNow);
				_list.Add(friend);
			}
			SaveInvitedFriends(_list);
		}

		public static IList<InvitedFriend> GetInvitedFriends()
		{
			return _list ?? (_list = LoadInvitedFriends());
		}

		public static bool Contains(SocnetPlatform platform, string id)
		{
			for (int i = 0; i < GetInvitedFriends().Count; i++) {
				var item = GetInvitedFriends()[i];
				if (item.Platform == platform && item.Id == id)
					return true;
			}
			return false;
		}

		public static void Clear()
		{
			// The empty string reads back as an empty list, and nulling _list forces the next
			// access to reload.
			PlayerPrefs.SetString(PlayerPrefsKey, string.Empty);
			_list = null;
		}

		static string PlayerPrefsKey
		{
			// An empty BaseId gives "InvitedFriends", while BaseId "7" gives "InvitedFriends_7".
			get { return string.IsNullOrEmpty(BaseId)? "InvitedFriends" : "InvitedFriends_" + BaseId; }
		}

		static List<InvitedFriend> LoadInvitedFriends()
		{
			var data = PlayerPrefs.GetString(PlayerPrefsKey);
			var result = new List<InvitedFriend>();
			if (!string.IsNullOrEmpty(data))
			{
				var r = new ByteReader(Convert.FromBase64String(data));
				while (r.Left > 0)
				{
					var aItem = new InvitedFriend(r);
					if (aItem.Id != null)
						result.Add(aItem);
					else {
						// One unreadable record discards the whole stored list and clears the
						// stored string.
						Clear();
						return new List<InvitedFriend>();
					}
				}
			}
			return result;
		}

		static void SaveInvitedFriends(IList<InvitedFriend> list)
		{
			var data = string.Empty;
			if (list != null) {
				var w = new ByteWriter(1024, 102400);
				foreach (var invitedFriend in list)
				{
					invitedFriend.EncodeTo(w);
				}
				data = Convert.ToBase64String(w.MakeData());
			}
			PlayerPrefs.SetString(PlayerPrefsKey, data);
		}
	}
}
