using JetBrains.Annotations;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
    /// <summary>
    /// Apply takes state by ref, so it can replace the caller's variable. Achieved only reads a
    /// copy.
    /// </summary>
    internal interface IAchievementModifier {
        // Return true is the level is achieved
        bool Apply([NotNull] ref AchievementState state, long value);
        bool Achieved(AchievementState state, AchievementLevel level, long value);
    }
}
