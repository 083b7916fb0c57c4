using System;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.Home {
    /// <summary>
    /// None is 0, so an unset tab reads as None.
    /// </summary>
    public enum JournalTabs {
        None,
        Defence,
        Attack,
        Mail,
    }

    /// <summary>
    /// A default WindowContext has PanelType None, ObjectId default, ActiveTab 0 and a null
    /// SearchText.
    /// </summary>
    public enum PanelType {
        None,
        UserInfoAndSearch,
        ClanInfo,
        Leaderboard,
    }

    /// <summary> Windows context: used from MainController and other places </summary>
    public struct WindowContext {
        // Window to show
        public PanelType PanelType;
        // id for user or clan if type is UserInfoAndSearch or ClanInfo
        public ObjectId ObjectId;
        // tab index if panel is left bottom panel
        public int ActiveTab;
        // search text if panel is left bottom panel
        public String SearchText;
    }
}
