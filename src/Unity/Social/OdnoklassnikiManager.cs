/*
 * Implements ISocnet for Odnoklassniki with the same request and reply pattern as the Mail.ru
 * manager: requests go out through Application.ExternalCall, and an OdnoklassnikiWrapper component
 * on a hidden GameObject kept across scene loads is given this manager as its parent for
 * delivering replies to the internal On* methods. Each On* method passes its result to the single
 * handler stored by the matching request. Login state comes only from OnInited, which also builds
 * AuthKey from the init string.
 */
using System;
using UnityEngine;
using Unity.Social;
using Common.Nexus;

namespace Unity.Social
{
	public class OdnoklassnikiManager : ISocnet
	{
		const string SocialManagerGameobject = "SocialJsWrapper";

		SocialFriend _selfInfo;
		
		/// <summary>
		/// One pending handler per request kind; a newer request of the same kind replaces the
		/// handler before the earlier reply arrives.
		/// </summary>
		SocialFriend.SocialInfo _getMyInfoHandler;
		System.Action _buyLotHandlerSuccess;
		System.Action _buyLotHandlerError;
		SocialFriend.SocialUsers _friendsInAppHandler;
		SocialFriend.SocialUsers _getUsersInfoHandler;
		SocialFriend.SocialUsers _friendsHandler;
		Action<bool> _groupMemberHandler;

		public OdnoklassnikiManager()
		{
			var go = new GameObject(SocialManagerGameobject);
			var wrapper = go.AddComponent<OdnoklassnikiWrapper>();                                                
            wrapper.ParentManager = this;
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
		}

		public SocnetPlatform Type
		{
			get { return SocnetPlatform.Odnoklassniki; }
		}

		public bool Ready { get; private set; }

		public string MySocialId { get; private set; }

		public SocialFriend MyInfo
		{
			get { return _selfInfo; }
		}

		public string BaseUrl
		{
			get { return "ok.ru"; }
		}

		public bool CanWallPost
		{
			get { return true; }
		}

		public bool CanInviteFriend
		{
			get { return true; }
		}

		public string AuthKey { get; private set; }

		public event Action<bool> OnLogin;

		/// <summary>
		/// Cached self-info answers synchronously; until OnGetSelf has run, the handler waits for
		/// that reply.
		/// </summary>
		public void GetMyInfo(SocialFriend.SocialInfo responseHandler)
		{
			if (_selfInfo != null) {
				if (responseHandler != null)
					responseHandler(_selfInfo);
				return;
			}
			_getMyInfoHandler = responseHandler;
			
			Application.ExternalCall("SocialGetSelf");
		}

		public void GetUsersInfo(string[] socialIds, SocialFriend.SocialUsers responseHandler)
		{
			_getUsersInfoHandler = responseHandler;
			// Ids are sent as one comma-separated string, e.g. {"1","2"} becomes "1,2".
			var tt = string.Join(",", socialIds);
			Application.ExternalCall("SocialGetUsers", tt);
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

		public void BuyLot(SocialBuyLot lot, System.Action onSuccess, System.Action onError)
		{
			_buyLotHandlerSuccess = onSuccess;
			_buyLotHandlerError = onError;
			// The order box gets the lot name, description and cost; the lot id is not passed.
			Application.ExternalCall("SocialShowOrderBox", lot.Name, lot.Description, lot.Cost);
		}

		public void DoPostWall(string text, string title, string imgUrl = null)
		{
			Application.ExternalCall("SocialWallPost", title, text, imgUrl);
		}

		public void DoInviteFriend(string text)
		{
			Application.ExternalCall("SocialInviteBox", text);
		}

		public void IsGroupMember(string groupId, Action<bool> responseHandler)
		{
			_groupMemberHandler = responseHandler;
			Application.ExternalCall("SocialGroupMember", groupId);
		}

		internal void OnInited(string myId)
		{
			Ready = true;
			// Expects exactly three ';'-separated parts: "5;ab;cd" gives MySocialId "5" and
			// AuthKey "ab&cd". Any other count logs an error and leaves both unchanged, yet Ready
			// is still set and OnLogin reports success for any non-empty string.
			var args = myId.Split(';');
			if (args.Length != 3)
				Debug.LogError("Wrong Odnoklassniki API init=" + myId);
			else {
				MySocialId = args[0];
				AuthKey = args[1] + "&" + args[2];
			}
			if (OnLogin != null)
				OnLogin.Invoke(!string.IsNullOrEmpty(myId));
		}

		internal void OnOrderSuccess()
		{
			Debug.Log("OdnoklassnikiManager.OnOrderSuccess");
			if (_buyLotHandlerSuccess != null)
				_buyLotHandlerSuccess();
		}

		internal void OnOrderFail()
		{
			Debug.LogError("OdnoklassnikiManager.OnOrderFail");
			if (_buyLotHandlerError != null)
				_buyLotHandlerError();
		}

		/// <summary>
		/// Only caches and answers; unlike the login path it never sets Ready or raises OnLogin.
		/// </summary>
		internal void OnGetSelf(SocialFriend me)
		{
			MySocialId = me.SocialId;
			_selfInfo = me;
			if (_getMyInfoHandler != null)
				_getMyInfoHandler(me);
		}

		internal void OnGetUsers(SocialFriend[] usersArray)
		{
			if (_getUsersInfoHandler != null)
				_getUsersInfoHandler(usersArray);
		}

		internal void OnGetAppUsers(SocialFriend[] appFriends)
		{			
			if (_friendsInAppHandler != null)
				_friendsInAppHandler(appFriends);
		}
		
		internal void OnGetMyFriends(SocialFriend[] friends)
		{			
			if (_friendsHandler != null)
				_friendsHandler(friends);
		}

		internal void OnGroupMember(bool isMember)
		{
			if (_groupMemberHandler != null)
				_groupMemberHandler(isMember);
		}
	}
}
