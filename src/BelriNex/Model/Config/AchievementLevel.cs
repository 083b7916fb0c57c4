/*
 * In a default instance the two string ids are null and the ints are 0.
 */
namespace BelriNex.Model.Config
{
    public struct AchievementLevel
    {
        public int Value;
        public int Gems;
        public int Exp;
        public string GoogleId;
        public string GameCenterId;
    }
}
