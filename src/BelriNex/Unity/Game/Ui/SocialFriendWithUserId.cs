using Common.Nexus;
using Unity.Social;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// A social network friend who plays, with the rating of the game user.
    /// </summary>
    public class SocialFriendWithUserId
    {
        public SocialFriend SocialFriend;
        public ObjectId UserId;
        public int Rating;
    }
}
