/*
 * Names blocks of user data, explicitly numbered 1 to 16, so none equals the default 0.
 */
namespace BelriNex.Model.User {
    public enum UserBlock {
        Header = 1,

        Resources = 2,

        // Unit squad
        Weapons = 3,

        // Buildings
        Info = 4,

        // Research
        Research = 5,

        OfflineEvents = 6,

        // Obstacles
        Obstacles = 7,

        // Pve
        PveCampaigns = 8,

        Achievement = 9,

        // Pve map
        PveMap = 10,

        Statistics = 11,

        Payments = 12,

        Chat = 13,

        Quests = 14,

        Notifications = 15,

        /// <summary>
        /// Layouts is the highest value, 16.
        /// </summary>
        Layouts = 16,
    }
}
