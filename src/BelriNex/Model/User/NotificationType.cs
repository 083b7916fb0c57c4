/*
 * Names notification kinds with explicit values 1 to 21, in order with no gaps.
 */
namespace BelriNex.Model.User {
    public enum NotificationType {
        Worker = 1,
        ArmyReady = 2,
        Research = 3,
        Shield = 4,
        WeaponReady = 5,
        Obstacle = 6,
        NewSeason = 7,
        Pve = 8,
        ForgotToProduceArmyAtHqLevel2 = 9,
        ForgotToSendShipSailingAtHqLevel2 = 10,
        ForgotToCompleteTutorial = 11,
        ComeBack1 = 12,
        ComeBack2 = 13,
        Obstacle2 = 14,
        Obstacle3 = 15,
        /// <summary>
        /// Clan war entries span 16 to 21, with ClanWarStart2 to ClanWarStart4 placed after
        /// ClanWarEnd.
        /// </summary>
        ClanWarStart = 16,
        ClanWarStartDefender = 17,
        ClanWarEnd = 18,
        ClanWarStart2 = 19,
        ClanWarStart3 = 20,
        ClanWarStart4 = 21,
    }
}
