/*
 * Implements ISocnet for a build hosted in a web page, talking to page JavaScript in both
 * directions. Requests go out through Application.ExternalCall with a JavaScript function name,
 * and replies come back as string calls on the public methods of MailruWrapper, a component on a
 * hidden persistent GameObject, which parses the JSON and forwards typed results to the manager's
 * internal On* methods. Those methods hand results to the handler stored when the request was
 * made. Ready and MySocialId are set by OnInited or OnGetSelf, and the wrapper's Start sends the
 * first self-info request itself.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Unity.Social;
using UnityEngine;

namespace Unity.Social
{
	public class MailruManager : ISocnet
	{
		const string SocialManagerGameobject = "SocialJsWrapper";

		SocialFriend _selfInfo;

		/// <summary>
		/// One pending handler per request kind: a second request of the same kind before the reply
		/// replaces the first handler, and each reply goes to whichever handler is stored at that
		/// moment.
		/// </summary>
		SocialFriend.SocialInfo _getMyInfoHandler;
		System.Action _buyLotHandlerSuccess;
		System.Action _buyLotHandlerError;
		SocialFriend.SocialUsers _friendsInAppHandler;
		SocialFriend.SocialUsers _getUsersInfoHandler;
		SocialFriend.SocialUsers _friendsHandler;
		Action<bool> _groupMemberHandler;

		public MailruManager()
		{
			// Hidden with HideAndDontSave and kept across scene loads by DontDestroyOnLoad, so the
			// wrapper outlives scene changes and keeps forwarding replies to this manager.
			GameObject go = new GameObject(SocialManagerGameobject);
			MailruWrapper wrapper = go.AddComponent<MailruWrapper>();                                                
            wrapper.ParentManager = this;
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
		}

		public SocnetPlatform Type
		{
			get { return SocnetPlatform.MailRu; }
		}

		public bool Ready { get; private set; }

		public string MySocialId { get; private set; }

		public SocialFriend MyInfo
		{
			get { return _selfInfo; }
		}

		public string BaseUrl
		{
			get { return "mail.ru"; }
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
		/// Once self-info is cached the handler is answered synchronously; otherwise it waits for
		/// the reply routed through OnGetSelf.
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
			// Ids go to the page as one comma-separated string, e.g. {"11","22"} becomes "11,22".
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
			// The order box gets the lot id, name and cost, unlike the Odnoklassniki manager,
			// which sends name, description and cost.
			Application.ExternalCall("SocialShowOrderBox", lot.Id, lot.Name, lot.Cost);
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

		/// <summary>
		/// Login counts as successful only for a non-empty id; Ready is set either way.
		/// </summary>
		internal void OnInited(string myId)
		{
			Ready = true;
			MySocialId = myId;
			if (OnLogin != null)
				OnLogin.Invoke(!string.IsNullOrEmpty(myId));
		}

		internal void OnOrderSuccess()
		{
			Debug.Log("MailruManager.OnOrderSuccess");
			if (_buyLotHandlerSuccess != null)
				_buyLotHandlerSuccess();
		}

		internal void OnOrderFail()
		{
			Debug.LogError("MailruManager.OnOrderFail");
			if (_buyLotHandlerError != null)
				_buyLotHandlerError();
		}

		/// <summary>
		/// Also serves as the login signal when self-info arrives before OnInited: OnLogin is
		/// raised here only while Ready is still false.
		/// </summary>
		internal void OnGetSelf(SocialFriend me)
		{
			MySocialId = me.SocialId;
			_selfInfo = me;
			if (!Ready) {
				Ready = true;
				if (OnLogin != null)
					OnLogin.Invoke(!string.IsNullOrEmpty(MySocialId));
			}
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

internal class MailruWrapper : MonoBehaviour
{
	public MailruManager ParentManager;

	#region MonoBehaviour lifecycle

    /// <summary>
    /// Asks for self-info as soon as the component starts, so the reply fills _selfInfo and can
    /// mark the manager Ready without any GetMyInfo call.
    /// </summary>
    public void Start()
    {
		Application.ExternalCall("SocialGetSelf");
    }

	#endregion

	public void OnInited(string myId)
	{
		ParentManager.OnInited(myId);
	}
	
	/// <summary>
	/// The string argument is ignored; only the order outcome is forwarded.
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

	public void OnGetSelf(string jsonData)
	{
		// The reply must be a JSON object with the fields uid, first_name, last_name and pic; a
		// null result is logged instead of forwarded.
		var me = SocialFriend.GetFromJsonDictionary(SocnetPlatform.MailRu, Common.Nexus.MiniJSON.Json.Deserialize(jsonData) as Dictionary<string, object>, 
		                                            "uid", "first_name", "last_name", "pic");
		if (me != null)
			ParentManager.OnGetSelf(me);
		else
			Debug.LogError("OnGetSelf. Wrong API data=" + jsonData);
	}
	
	public void OnGetUsers(string jsonData)
	{
        SocialFriend[] users = GetUsers(jsonData);
		if (users != null)
			ParentManager.OnGetUsers(users);
		else 
			Debug.LogError("OnGetUsers. Wrong API data=" + jsonData);
	}
	
	public void OnGetMyFriends(string jsonData)
	{
		SocialFriend[] users = GetUsers(jsonData);
		if (users != null)
			ParentManager.OnGetMyFriends(users);
		else 
			Debug.LogError("OnGetUsers. Wrong API data=" + jsonData);
	}

	public void OnGetAppUsers(string jsonData)
	{
		SocialFriend[] users = GetUsers(jsonData);
		if (users != null)
			ParentManager.OnGetAppUsers(users);
		else 
			Debug.LogError("OnGetAppUsers. Wrong API data=" + jsonData);
	}

	public void OnGroupMember(string jsonData)
	{
		var json = Common.Nexus.MiniJSON.Json.Deserialize(jsonData) as Dictionary<string, object>;
		if (json != null) {
			object member;
			json.TryGetValue("member", out member);
			// Only the string "1" counts as membership; a missing key leaves member null and gives
			// false.
			ParentManager.OnGroupMember((string)member == "1");
		}
		else 
			Debug.LogError("OnGroupMember. Wrong API data=" + jsonData);
	}

	/// <summary>
	/// Expects a JSON array of user objects and returns one entry per element; any other top-level
	/// value returns null, which each caller logs as wrong data.
	/// </summary>
	SocialFriend[] GetUsers(string jsonData)
	{
		SocialFriend[] users = null;
		var list = Common.Nexus.MiniJSON.Json.Deserialize(jsonData) as List<object>;
		if (list != null) {
			users = new SocialFriend[list.Count];
			for (int i = 0; i < list.Count; i++)
			{				
				users[i] = ConvertToSocialFriend(list[i] as Dictionary<string, object>);
			}
		}
		return users;
	}

	SocialFriend ConvertToSocialFriend(Dictionary<string, object> d)
    {
        return SocialFriend.GetFromJsonDictionary(SocnetPlatform.MailRu, d, "uid", "first_name", "last_name", "pic");
    }
}
}
