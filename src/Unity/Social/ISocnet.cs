using System;

namespace Unity.Social
{
	/// <summary>
	/// The social network the game runs in: who the player is, wall posts, invites, groups and
	/// payments through the network.
	/// </summary>
	public interface ISocnet
	{
		SocnetPlatform Type { get; }
		bool Ready { get; }
		string MySocialId { get; }
		string AuthKey { get; }
		SocialFriend MyInfo { get; }
		bool CanWallPost { get; }
		bool CanInviteFriend { get; }
		event Action<bool> OnLogin;
		void DoPostWall(string text, string title, string imgUrl = null);
		void DoInviteFriend(string text = null);
		void IsGroupMember(string groupId, Action<bool> responseHandler);
		void BuyLot(SocialBuyLot lot, Action onSuccess, Action onError);
	}
}
