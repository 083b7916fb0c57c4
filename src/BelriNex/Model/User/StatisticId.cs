/*
 * Names statistics with explicit values 0 to 23, in order with no gaps.
 */
namespace BelriNex.Model.User {
    public enum StatisticId {
        Donated = 0,
        Received = 1,
        AttackVictories = 2,
        AttackLooses = 3,
        DefenceVictories = 4,
        DefenceLooses = 5,
        Stars = 6,
        BestRating = 7,
        PveStars = 8,
        PveRevealed = 9,
        PveMonsters = 10,
        ReceivedGold = 11,
        Online = 12,
        SeasonAttacks = 13,
        SeasonStars = 14,
        ReceivedSteam = 15,
        /// <summary>
        /// PvE attack results sit at 16 and 17, apart from the other PvE entries at 8 to 10.
        /// </summary>
        PveAttackVictories = 16,
        PveAttackLooses = 17,
        SpentGems = 18,
        RemovedFlyer = 19,
        ClanWarAttacks = 20,
        AdsWatched = 21,
        SpentGemsOffer = 22,
        /// <summary>
        /// LastPvpResults is the highest value, 23.
        /// </summary>
        LastPvpResults = 23,
    }
}
