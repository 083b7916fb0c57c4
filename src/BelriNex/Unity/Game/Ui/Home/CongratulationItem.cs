using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home {
    /// <summary> Parameters from server side. Used to show congratulation message in base. </summary>
    public struct CongratulationItem {
        /// <summary>
        /// A default item has Type Undefined, because zero is the first member.
        /// </summary>
        public CongratulationType Type;
        public Building Building;
        // Used instead of building id, because pve base can contains several buildings with the same id.
        public int BuildingLevel;
        public int QuestId;
        /// <summary>
        /// AchievementId and AchievementLevel are separate fields, so an achievement is identified
        /// by the pair.
        /// </summary>
        public AchievementId AchievementId;
        public int AchievementLevel;
    }

    /// <summary>
    /// Undefined is 0, which is the Type a default CongratulationItem carries.
    /// </summary>
    public enum CongratulationType {
        Undefined,
        BuildingConstructed,
        QuestCompleted,
        AchievementCompleted,
    }
}
