/*
 * Contiguous ids from 1 to 17 with no 0 member, so default(AchievementId) matches no achievement.
 * Each value is written out, so adding a member shifts none of the others.
 */
namespace BelriNex.Model.Config
{
    public enum AchievementId
    {
        GoldStorage = 1,
        Obstacles = 2,
        Units = 3,
        Hq = 4,
        StealGold = 5,
        StealSteam = 6,
        Rating = 7,
        DestroyWall = 8,
        DestroyHq = 9,
        DestroyBuilder = 10,
        WinAttack = 11,
        WinDefence = 12,
        DestroyMortar = 13,
        Donate = 14,
        RevealMap = 15,
        RevealFisherIsland = 16,
        FacebookFriends = 17
    }
}
