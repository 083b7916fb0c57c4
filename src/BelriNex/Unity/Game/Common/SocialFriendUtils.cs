using System;
using System.Collections.Generic;
using System.Linq;
using Common.Net;
using Common.Nexus;
using Share = BelriNex.Unity.Game.Share;

namespace Unity.Social
{
	/// <summary>
	/// The player's Facebook friends who use the app, with the game accounts the server finds for
	/// them. A friend's level is FriendPlays when it has an account, FriendInApp when it only uses
	/// the app, 0 otherwise.
	/// </summary>
	public static class SocialFriendUtils
	{
		public const int FriendInApp = 1;
		public const int FriendPlays = 2;

		private static readonly Dictionary<string, ObjectId> UserIds = new Dictionary<string, ObjectId>();

		public static SocialFriend[] MyFriendsInApp { get; private set; }

		public static bool HaveFriends { get { return MyFriendsInApp != null && MyFriendsInApp.Length > 0; } }

		public static bool IsSocialLinked()
		{
			return Share.Socnet != null || FacebookAdapter.Authenticated;
		}

		public static SocialFriend FacebookShortInfoToSocialFriend(FacebookAdapter.UserShortInfo info)
		{
			return new SocialFriend(SocnetPlatform.Facebook, info.Id, info.Name, info.LastName, info.Image);
		}

		public static void LoadMyFriends(Action onLoaded = null)
		{
			FacebookAdapter.GetFriendsInApp(infos =>
			{
				var friends = infos.Select(FacebookShortInfoToSocialFriend).ToArray();
				FindUsers(friends, () =>
				{
					MyFriendsInApp = friends;
					if (onLoaded != null)
						onLoaded();
				});
			});
		}

		private static void FindUsers(SocialFriend[] friends, Action done)
		{
			if (friends.Length == 0 || Share.Client == null || Share.Client.Auth == null)
			{
				done();
				return;
			}
			Share.Client.Auth.FindFriends(UserCredentialsType.Facebook, friends.Select(f => f.SocialId), found =>
			{
				foreach (var user in found)
					UserIds[user.Key] = user.Value;
				done();
			});
		}

		public static ObjectId GetIdMyFriend(string socialId)
		{
			ObjectId id;
			return UserIds.TryGetValue(socialId, out id) ? id : ObjectId.Bad;
		}

		public static int GetIdMyFriendLevel(string socialId)
		{
			if (UserIds.ContainsKey(socialId))
				return FriendPlays;
			return MyFriendsInApp != null && MyFriendsInApp.Any(f => f.SocialId == socialId) ? FriendInApp : 0;
		}

		/// <summary>
		/// Counts the friends invited on the platform who now play.
		/// </summary>
		public static void CheckInvitedFirends(SocnetPlatform platform, Action<int> onCount)
		{
			LoadMyFriends(() => onCount(InvitedFriends.GetInvitedFriends().Count(f => f.Platform == platform && UserIds.ContainsKey(f.Id))));
		}
	}
}
