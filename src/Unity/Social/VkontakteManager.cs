/*
 * Implements the social-network interface for VK by calling JavaScript functions on the hosting
 * page; replies come back through a VkontakteWrapper on a hidden GameObject and go to
 * caller-supplied handlers. Each request kind keeps one stored handler, so a repeat request before
 * the reply replaces it and only the latest caller is answered. Login completes at OnInited or the
 * first OnGetSelf, whichever comes first. Friends-in-app lookups take two steps: ids first, then
 * full profiles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Unity.Social
{
	public class VkontakteManager : ISocnet
	{
		const string SocialManagerGameobject = "SocialJsWrapper";

		private SocialFriend _selfInfo;

		private SocialFriend.SocialInfo _getMyInfoHandler;
		private Action _buyLotHandlerSuccess;
		private Action _buyLotHandlerError;
		private SocialFriend.SocialUsers _friendsInAppHandler;
		private SocialFriend.SocialUsers _getUsersInfoHandler;
		private SocialFriend.SocialUsers _friendsHandler;
		private Action<Dictionary<int, string>> _ordersGetAmount;
		private Action<bool> _groupMemberHandler;
		private Action<int> _userSettingsMemberHandler;
		public event Action<bool> OnLogin;

		/// <summary>
		/// The GameObject is hidden from the hierarchy and kept across scene loads, so replies
		/// still reach this manager after a scene change.
		/// </summary>
		public VkontakteManager()
		{
			var gameObject = new GameObject(SocialManagerGameobject);
			var wrapper = gameObject.AddComponent<VkontakteWrapper>();
			wrapper.ParentManager = this;

			gameObject.hideFlags = HideFlags.HideInHierarchy;
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}

		public SocnetPlatform Type
		{
			get
			{
				return SocnetPlatform.Vkontakte;
			}
		}

		public bool Ready { get; private set; }

		public string MySocialId { get; private set; }

		public SocialFriend MyInfo
		{
			get
			{
				return _selfInfo;
			}
		}

		public string BaseUrl
		{
			get
			{
				return "vk.com";
			}
		}

		public bool CanWallPost
		{
			get
			{
				return true;
			}
		}

		public bool CanInviteFriend
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Answers at once from the cached profile once OnGetSelf has stored one; otherwise the
		/// handler waits for the page's reply.
		/// </summary>
		public void GetMyInfo(SocialFriend.SocialInfo responseHandler)
		{
			if (_selfInfo != null)
			{
				if (responseHandler != null)
				{
					responseHandler(_selfInfo);
				}
			}
			else
			{
				_getMyInfoHandler = responseHandler;
				Application.ExternalCall("SocialGetSelf");
			}
		}

		public void GetUsersInfo(string[] socialIds, SocialFriend.SocialUsers responseHandler)
		{
			_getUsersInfoHandler = responseHandler;
			var ids = string.Join(",", socialIds);
			Application.ExternalCall("SocialGetUsers", ids);
		}

		public void GetMyFriends(SocialFriend.SocialUsers responseHandler)
		{
			_friendsHandler = responseHandler;
			Application.ExternalCall("SocialGetMyFriends");
		}

		public void GetFriendsInApp(SocialFriend.SocialUsers responseHandler)
		{
			_friendsInAppHandler = responseHandler;
			Application.ExternalCall("SocialGetAppUsers");
		}

		/// <summary>
		/// Only the lot name goes to the page. Success, failure and cancel replies later invoke the
		/// stored handlers.
		/// </summary>
		public void BuyLot(SocialBuyLot lot, Action onSuccess, Action onError)
		{
			_buyLotHandlerSuccess = onSuccess;
			_buyLotHandlerError = onError;
			Application.ExternalCall("SocialShowOrderBox", lot.Name);
		}

		/// <summary>
		/// Only VK photo identifiers such as "photo-123_456" are accepted as attachments. Any other
		/// imgUrl, such as an http link, is logged, and the post still goes out with a null
		/// attachment.
		/// </summary>
		public void DoPostWall(string text, string title, string imgUrl = null)
		{
			string attachment = null;
			if (imgUrl != null)
			{
				var vkAttachment = new Regex("^photo\\-?\\d+_\\d+$");
				if (vkAttachment.Match(imgUrl).Success)
				{
					attachment = imgUrl;
				}
				else
				{
					Debug.LogErrorFormat("Wrong imgUrl=\"{0}\" for VK wall post", imgUrl);
				}
			}
			Application.ExternalCall("SocialWallPost", text, attachment);
		}

		public void DoInviteFriend(String text)
		{
			Application.ExternalCall("SocialInviteBox");
		}

		public void IsGroupMember(string groupId, Action<bool> responseHandler)
		{
			_groupMemberHandler = responseHandler;
			Application.ExternalCall("SocialGroupMember", groupId);
		}

		public void GetUserSettings(Action<int> responseHandler)
		{
			_userSettingsMemberHandler = responseHandler;
			Application.ExternalCall("SocialGetUserSettings");
		}

		/// <summary>
		/// The votes are sent as one comma-separated string, so {1,5,10} becomes "1,5,10".
		/// </summary>
		public void OrdersGetAmount(int[] votes, Action<Dictionary<int, string>> responseHandler)
		{
			_ordersGetAmount = responseHandler;
			var vs = string.Join(",", votes.Select(x => x.ToString()).ToArray());

			Application.ExternalCall("SocialOrdersGetAmount", vs);
		}

		public void ShowSettingsBox(int mask)
		{
			Application.ExternalCall("SocialShowSettingsBox", mask);
		}

		public string AuthKey { get; private set; }
		#region Events
		/// <summary>
		/// The string has the form "id;key". "123;abc" gives id 123 and AuthKey abc, while "123"
		/// leaves AuthKey null. Null becomes an empty id and raises OnLogin(false), and Ready is
		/// still set.
		/// </summary>
		internal void OnInited(string s)
		{
			var values = (s ?? String.Empty).Split(';');
			MySocialId = values[0];
			AuthKey = values.Length > 1 ? values[1] : null;
			Ready = true;
			if (OnLogin != null)
			{
				OnLogin(!String.IsNullOrEmpty(s));
			}
		}

		internal void OnOrderSuccess(int orderId)
		{
			Debug.Log("VkontakteManager.OnOrderSuccess orderId=" + orderId);
			if (_buyLotHandlerSuccess != null)
			{
				_buyLotHandlerSuccess();
			}
		}

		internal void OnOrderFail(int errorCode)
		{
			Debug.LogError("VkontakteManager.OnOrderFail errorCode=" + errorCode);
			if (_buyLotHandlerError != null)
			{
				_buyLotHandlerError();
			}
		}

		/// <summary>
		/// Cancel reuses the error handler, so a caller cannot tell it apart from a failure.
		/// </summary>
		internal void OnOrderCancel()
		{
			Debug.Log("VkontakteManager.OnOrderCancel");
			if (_buyLotHandlerError != null)
			{
				_buyLotHandlerError();
			}
		}

		/// <summary>
		/// OnLogin fires here only if OnInited has not already set Ready. The info handler runs on
		/// every self reply, including the one the wrapper requests at start, and it is not cleared
		/// afterwards.
		/// </summary>
		internal void OnGetSelf(SocialFriend me, string accessToken)
		{
			MySocialId = me.SocialId;
			AuthKey = accessToken;
			_selfInfo = me;
			if (!Ready)
			{
				Ready = true;
				if (OnLogin != null)
				{
					OnLogin(!String.IsNullOrEmpty(MySocialId));
				}
			}
			if (_getMyInfoHandler != null)
			{
				_getMyInfoHandler(me);
			}
		}

		internal void OnGetUsers(SocialFriend[] usersArray)
		{
			if (_getUsersInfoHandler != null)
			{
				_getUsersInfoHandler(usersArray);
			}
		}

		internal void OnOrdersGetAmount(Dictionary<int, string> votes)
		{
			if (_ordersGetAmount != null)
			{
				_ordersGetAmount(votes);
			}
		}

		/// <summary>
		/// First stage of GetFriendsInApp. The entries carry only ids, so they are requested again
		/// as full profiles, with OnGetFullAppUsers as the handler. This replaces any pending
		/// GetUsersInfo handler, and a null array sends an empty id list.
		/// </summary>
		internal void OnGetAppUsers(SocialFriend[] appFriends)
		{
			var ids = new List<string>();
			if (appFriends != null)
			{
				foreach (var item in appFriends)
				{
					ids.Add(item.SocialId);
				}
			}

			GetUsersInfo(ids.ToArray(), OnGetFullAppUsers);
		}

		void OnGetFullAppUsers(SocialFriend[] appFriends)
		{
			if (_friendsInAppHandler != null)
			{
				_friendsInAppHandler(appFriends);
			}
		}

		internal void OnGetMyFriends(SocialFriend[] friends)
		{
			if (_friendsHandler != null)
			{
				_friendsHandler(friends);
			}
		}

		internal void OnGroupMember(bool isMember)
		{
			if (_groupMemberHandler != null)
			{
				_groupMemberHandler(isMember);
			}
		}

		public void OnGetUserSettings(int permission)
		{
			if (_userSettingsMemberHandler != null)
			{
				_userSettingsMemberHandler(permission);
			}
		}
		#endregion
	}
}
