/*
 * Receives text replies for VK, parses them and passes typed results to ParentManager, which must
 * be assigned before any reply arrives. User records become SocialFriend objects with their photo
 * links moved to https. Order and settings codes are parsed as integers, and vote prices are read
 * from nested JSON. Malformed input is logged, and in most handlers the manager is then not
 * called, so its stored handler stays waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Nexus.MiniJSON;
using System.Text.RegularExpressions;

namespace Unity.Social
{
	class VkontakteWrapper : MonoBehaviour
	{
		public VkontakteManager ParentManager;

		public VkontakteWrapper()
		{

		}

		/// <summary>
		/// Requests the current user's profile as soon as the component starts. The reply fills the
		/// manager's cache and may complete login.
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
		/// An id that cannot be parsed is logged and reported as order 0, so the purchase is still
		/// treated as a success.
		/// </summary>
		public void OnOrderSuccess(string orderIdStr)
		{
			int orderId;
			if (!Int32.TryParse(orderIdStr, out orderId))
			{
				Debug.LogErrorFormat("cant parse orderid from string {0}, expected int value", orderIdStr);
				orderId = 0;
			}
			ParentManager.OnOrderSuccess(orderId);
		}

		public void OnOrderFail(int errorCode)
		{
			ParentManager.OnOrderFail(errorCode);
		}

		public void OnOrderCancel(int tmp)
		{
			ParentManager.OnOrderCancel();
		}

		public void OnError(string message)
		{
			Debug.LogError("Social API error: " + message);
		}

		/// <summary>
		/// The access_token key is optional; when it is absent, the manager receives a null key.
		/// </summary>
		public void OnGetSelf(string jsonData)
		{
			var dic = (Json.Deserialize(jsonData) as Dictionary<string, object>);
			var me = ConvertToSocialFriend(dic);
			if (me != null && dic != null)
			{
				object accessToken;
				dic.TryGetValue("access_token", out accessToken);
				ParentManager.OnGetSelf(me, (string) accessToken);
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

		public void OnGetAppUsers(string jsonData)
		{
			var appFriends = GetUsersId(jsonData);
			if (appFriends != null)
			{
				ParentManager.OnGetAppUsers(appFriends);
			}
			else
			{
				Debug.LogError("OnGetAppUsers. Wrong API data=" + jsonData);
			}
		}

		/// <summary>
		/// Only the exact text "1" means membership; "0", null or any other text yields false.
		/// </summary>
		public void OnGroupMember(string jsonData)
		{
			ParentManager.OnGroupMember(jsonData == "1");
		}

		public void OnGetUserSettings(string settings)
		{
			int mask;
			if (Int32.TryParse(settings, out mask))
			{
				ParentManager.OnGetUserSettings(mask);
			}
			else
			{
				Debug.LogError("OnGetUserSettings. Wrong settings=" + settings);
			}
		}

		/// <summary>
		/// Expects a list whose first entry holds an "amounts" list of objects, each with a string
		/// "votes" and a "description". Brace groups are stripped, so "100 gold{x}" under votes
		/// "10" maps 10 to "100 gold". Entries with unparseable votes or an empty description are
		/// skipped, and a repeated vote count keeps the last entry.
		/// </summary>
		public void OnOrdersGetAmount(string jsonData)
		{

			var dataList = Json.Deserialize(jsonData) as List<object>;
			if (dataList != null && dataList.Count > 0)
			{
				var d = dataList[0] as Dictionary<string, object>;
				if (d != null && d.ContainsKey("amounts"))
				{
					var l = d["amounts"] as List<object>;
					if (l != null)
					{
						var res = new Dictionary<int, string>();
						foreach (var item in l)
						{
							var o = item as Dictionary<string, object>;
							int votes;
							if (o != null && Int32.TryParse(o["votes"] as string, out votes))
							{
								var description = o["description"] as string;
								if (!String.IsNullOrEmpty(description))
								{
									res[votes] = Regex.Replace(description, @"{[^}]+}", String.Empty);
								}
							}
						}
						ParentManager.OnOrdersGetAmount(res);
						return;
					}
				}
			}
			Debug.LogError("OnOrdersGetAmount. Wrong API data=" + jsonData);
		}

		private SocialFriend[] GetUsers(string jsonData)
		{
			SocialFriend[] friends = null;
			var list = Json.Deserialize(jsonData) as List<object>;
			if (list != null)
			{
				friends = new SocialFriend[list.Count];
				for (var i = 0; i < list.Count; i++)
				{
					friends[i] = ConvertToSocialFriend(list[i] as Dictionary<string, object>);
				}
			}

			return friends;
		}

		/// <summary>
		/// App-user replies are a list of bare ids, so each one becomes a SocialFriend without
		/// names. The id is joined to an empty string, so 123 becomes "123".
		/// </summary>
		private SocialFriend[] GetUsersId(string jsonData)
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
						friends[i] = new SocialFriend(SocnetPlatform.Vkontakte, string.Empty + list[i], null, null, null);
					}
				}
			}

			return friends;
		}

		private SocialFriend ConvertToSocialFriend(Dictionary<string, object> d)
		{
			var friend = SocialFriend.GetFromJsonDictionary(SocnetPlatform.Vkontakte, d, "id", "first_name", "last_name", "photo_50");
			if (friend != null && !String.IsNullOrEmpty(friend.PhotoFullUrl))
			{
				var photoUrl = Regex.Replace(Regex.Replace(friend.PhotoFullUrl,
				                            @"http://cs(\d+)\.vk\.me/", "https://pp.vk.me/c$1/"), "http://vk\\.com/", "https://vk.com/");
				if (photoUrl == "https://vk.com/images/camera_50.png")
				{
					photoUrl = null;
				}
				friend.PhotoFullUrl = photoUrl;
			}

			return friend;
		}
	}
}
