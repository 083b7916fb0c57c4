/*
 * Turns text replies for the Odnoklassniki social network into calls on ParentManager. Each public
 * one-argument handler parses the text as JSON where needed and converts user records into
 * SocialFriend objects. Malformed data is logged. ParentManager must be assigned before any reply
 * arrives, because every handler other than OnError uses it.
 */
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

using Common.Nexus.MiniJSON;

#pragma warning disable 108

namespace Unity.Social
{
	class OdnoklassnikiWrapper : MonoBehaviour
	{
		public OdnoklassnikiManager ParentManager;

		public OdnoklassnikiWrapper()
		{

		}

		/// <summary>
		/// Requests the current user's profile through the page's SocialGetSelf function as soon as
		/// the component starts.
		/// </summary>
		public void Start()
		{
			Application.ExternalCall("SocialGetSelf");
		}

		public void OnInited(string myId)
		{
			ParentManager.OnInited(myId);
		}

		/// <summary>
		/// The argument is ignored, so any call counts as a completed order.
		/// </summary>
		public void OnOrderSuccess(string tmp = null)
		{
			ParentManager.OnOrderSuccess();
		}

		public void OnOrderFail(string tmp = null)
		{
			ParentManager.OnOrderFail();
		}

		public void OnError(string message)
		{
			Debug.LogError("Social API error: " + message);
		}

		/// <summary>
		/// JSON that is not an object makes the cast yield null, and GetFromJsonDictionary rejects
		/// that. So the error branch covers both malformed text and a profile without a uid.
		/// </summary>
		public void OnGetSelf(string jsonData)
		{
			var me = ConvertToSocialFriend(Json.Deserialize(jsonData) as Dictionary<string, object>);
			if (me != null)
			{
				ParentManager.OnGetSelf(me);
			}
			else
			{
				Debug.LogError("OnGetSelf. Wrong API data=" + jsonData);
			}
		}

		public void OnGetUsers(string jsonData)
		{
			var friends = GetUsers(jsonData);
			if (friends != null)
			{
				ParentManager.OnGetUsers(friends);
			}
			else
			{
				Debug.LogError("OnGetUsers. Wrong API data=" + jsonData);
			}
		}

		public void OnGetMyFriends(string jsonData)
		{
			var friends = GetUsers(jsonData);
			if (friends != null)
			{
				ParentManager.OnGetMyFriends(friends);
			}
			else
			{
				Debug.LogError("OnGetUsers. Wrong API data=" + jsonData);
			}
		}

		/// <summary>
		/// Unlike OnGetUsers, an empty reply is not an error. Both empty text and malformed text
		/// reach the manager as null, so the manager is notified in every case.
		/// </summary>
		public void OnGetAppUsers(string jsonData)
		{
			SocialFriend[] appFriends = null;
			if (!string.IsNullOrEmpty(jsonData))
			{
				appFriends = GetUsers(jsonData);
				if (appFriends == null)
				{
					Debug.LogError("OnGetAppUsers. Wrong API data=" + jsonData);
				}
			}
			ParentManager.OnGetAppUsers(appFriends);
		}

		/// <summary>
		/// The first list entry describes the current user. Only ACTIVE, ADMIN and MODERATOR count
		/// as membership, so an empty list, a missing status or any other status yields false.
		/// </summary>
		public void OnGroupMember(string jsonData)
		{
			var friends = Json.Deserialize(jsonData) as List<object>;
			if (friends != null)
			{
				var isMember = false;
				if (friends.Count > 0)
				{
					var me = friends[0] as Dictionary<string, object>;
					object value;
					if (me != null && me.TryGetValue("status", out value))
					{
						var status = (string) value;
						isMember = status == "ACTIVE" || status == "ADMIN" || status == "MODERATOR";
					}
				}

				ParentManager.OnGroupMember(isMember);
			}
			else
			{
				Debug.LogError("OnGroupMember. Wrong API data=" + jsonData);
			}
		}

		/// <summary>
		/// Returns null for empty text or non-list JSON. Otherwise there is one slot per entry, and
		/// entries that are not objects or lack a uid stay null: [{"uid":5},7] gives two slots, the
		/// second null.
		/// </summary>
		private SocialFriend[] GetUsers(string jsonData)
		{
			SocialFriend[] friends = null;
			if (!string.IsNullOrEmpty(jsonData))
			{
				var list = Json.Deserialize(jsonData) as List<object>;
				if (list != null)
				{
					friends = new SocialFriend[list.Count];
					for (var i = 0; i < list.Count; i++)
					{
						friends[i] = ConvertToSocialFriend(list[i] as Dictionary<string, object>);
					}
				}
			}

			return friends;
		}

		/// <summary>
		/// Maps the uid, first_name, last_name and pic50x50 fields of an Odnoklassniki user record.
		/// </summary>
		private SocialFriend ConvertToSocialFriend(Dictionary<string, object> d)
		{
			return SocialFriend.GetFromJsonDictionary(SocnetPlatform.Odnoklassniki, d, "uid", "first_name", "last_name", "pic50x50");
		}
	}
}
