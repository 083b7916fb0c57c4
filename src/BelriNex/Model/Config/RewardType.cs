/*
 * Ship is 0, so an unset RewardType reads as Ship.
 */
namespace BelriNex.Model.Config
{
    public enum RewardType
    {
        Ship,
        Base,
        Fake,
        Delayed
    }
}
