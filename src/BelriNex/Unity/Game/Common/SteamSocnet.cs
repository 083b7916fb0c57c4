/*
 * ISocnet implementation for Steam built on SteamAdapter. The constructor stores the app id and
 * requests an auth session ticket. Ready turns true once the adapter is initialized and a
 * non-empty ticket has arrived, and each ticket raises OnLogin. Own info and friend lists are
 * fetched once and cached. Wall posting, group membership and purchases are not supported, while
 * invites open Steam's dialog for the lobby id given to the constructor.
 */
using System;
using System.Collections.Generic;
using Unity.GameEngine;
using Unity.Social;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Common
{
	public class SteamSocnet : ISocnet
	{
		private readonly ulong _steamIdLobby;

		public event Action<bool> OnLogin;
		
		public SteamSocnet(ulong steamAppId, ulong steamIdLobby)
		{
			_steamIdLobby = steamIdLobby;
			SteamAdapter.SteamAppId = steamAppId;
			AscAuthKey();
		}

		public SocnetPlatform Type
		{
			get { return SocnetPlatform.Steam; }
		}

		public bool Ready
		{
			get { return SteamAdapter.Initialized && !string.IsNullOrEmpty(AuthKey); }
		}
		
		public string MySocialId
		{
			get
			{
				ulong id = SteamAdapter.Instance.GetUserSteamId();
				// A zero Steam id is reported as an empty string.
				return id != 0 ? id.ToString() : string.Empty;
			}
		}
		
		public SocialFriend MyInfo { get; private set; }
		
		public void GetMyInfo(SocialFriend.SocialInfo responseHandler)
		{
			if (MyInfo == null)
			{
				MyInfo = CreateSocialInfo(SteamAdapter.Instance.GetUserSteamId());
			}

			if (responseHandler != null)
			{
				responseHandler(MyInfo);
			}
		}
		
		/// <summary>
		/// Filled on first request and never refreshed for the life of this instance.
		/// </summary>
		private SocialFriend[] _friends;
		private SocialFriend[] _appFriends;

		public void GetMyFriends(SocialFriend.SocialUsers responseHandler)
		{
			if (_friends == null)
			{
				_friends = GetFriends(4);//k_EFriendFlagImmediate
			}

			if (responseHandler != null)
			{
				responseHandler(_friends);
			}
		}

		public void GetFriendsInApp(SocialFriend.SocialUsers responseHandler)
		{
			if (_appFriends == null)
			{
				_appFriends = GetFriends(16);
			}

			if (responseHandler != null)
			{
				responseHandler(_appFriends);
			}
		}
		
		public void BuyLot(SocialBuyLot lot, Action onSuccess, Action onError)
		{
			// Purchases through this socnet always throw.
			throw new NotSupportedException();
		}
		
		public string BaseUrl
		{
			get
			{
				return "steam.com";
			}
		}
		
		public void DoPostWall(string text, string title, string imgUrl = null)
		{
			Debug.LogWarning("[Steam] Ignore DoPostWall");
		}
		
		public bool CanWallPost
		{
			get
			{
				return false;
			}
		}
		
		public bool CanInviteFriend
		{
			get
			{
				return true;
			}
		}
		
		public void DoInviteFriend(string text)
		{
			SteamAdapter.Instance.OpenInviteDialog(_steamIdLobby);
		}

		public void IsGroupMember(string groupId, Action<bool> responseHandler)
		{
			Debug.LogWarning("[Steam] IsGroupMember=" + groupId);
			if (responseHandler != null)
			{
				responseHandler(false);
			}
		}
		
		public void OpenGamePage()
		{
			Application.OpenURL("http://store.steampowered.com/app/" +  SteamAdapter.SteamAppId);
		}
		
		private static SocialFriend CreateSocialInfo(ulong id)
		{
			// Name and avatar come from SteamAdapter; the two null arguments leave the other
			// profile fields empty.
			return new SocialFriend(SocnetPlatform.Steam, id.ToString(), SteamAdapter.Instance.GetFriendName(id), null, null)
			{
				PhotoTexture = SteamAdapter.Instance.GetAvatar(id)
			};
		}
		
		private static SocialFriend[] GetFriends(int friendFlags)
		{
			List<SocialFriend> res = new List<SocialFriend>();

			var steamIds = SteamAdapter.Instance.GetFriends(friendFlags);
			foreach (ulong steamId in steamIds)
			{
				res.Add(CreateSocialInfo(steamId));
			}
			return res.ToArray();
		}
		
		public string AuthKey
		{
			get
			{
				// Requests a ticket if none is stored, but returns what is stored now, which can
				// still be null until OnAuthTicket runs.
				if (_authKey == null)
				{
					AscAuthKey();
				}
				return _authKey;
			}
		}

		private string _authKey;
		private bool _ascedAuthKey;

		private void AscAuthKey()
		{
			// The flag prevents a duplicate request while one is pending; OnAuthTicket clears it.
			if (!_ascedAuthKey)
			{
				_ascedAuthKey = true;
				SteamAdapter.Instance.GetAuthSessionTicket(OnAuthTicket);
			}
		}
		
		private void OnAuthTicket(string ticket)
		{
			// A null ticket leaves _authKey null, so the next AuthKey read requests again. An
			// empty ticket is stored, so no new request is made and Ready stays false.
			_ascedAuthKey = false;
			_authKey = ticket;
			if (OnLogin != null)
			{
				// Login is reported as successful only for a non-empty ticket.
				OnLogin(!string.IsNullOrEmpty(ticket));
			}
		}
	}
}
