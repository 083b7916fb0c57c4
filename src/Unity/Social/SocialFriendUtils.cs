using System.Collections.Generic;
using System.Linq;

namespace Unity.Social
{
	/// <summary>
	/// The player's Facebook friends who play the game, loaded once on demand.
	/// </summary>
	public static class SocialFriendUtils
	{
		public const int FriendInApp = 2;

		public static HashSet<string> MyFriendsInApp { get; private set; }

		public static void LoadMyFriends()
		{
			FacebookAdapter.GetFriendsInApp(friends => MyFriendsInApp = new HashSet<string>(friends.Select(f => f.Id)));
		}

		/// <summary>
		/// FriendInApp for a friend who plays, 0 for anyone else or before the friends are loaded.
		/// </summary>
		public static int GetIdMyFriendLevel(string id)
		{
			return MyFriendsInApp != null && MyFriendsInApp.Contains(id) ? FriendInApp : 0;
		}
	}
}
