/*
 * Shows either one player's profile or the clan search in the same window panel, picked by whether
 * the given id is valid. It stores that choice, with any typed search text, in a WindowContext so
 * RestoreFromContext can rebuild the panel later.
 */
using System;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A player's profile, or the clan search when no player is given.
    /// </summary>
    public class UserInfoAndClanSearchPanel : WindowContentPanel
    {
        public UserInfoPanel UserInfoPanel;
        public ClanSearchScript ClanSearchScript;
        public Action<ObjectId> OnClanInfoAction;

        private ObjectId _userId = ObjectId.None;

        private UserInfoAndClanSearchPanel()
            : base(PanelType.UserInfoAndSearch)
        {
        }

        public override void FillPanel(ObjectId id, int activeTab = -1)
        {
            _userId = id;
            var user = id.Valid;
            gameObject.SetActive(true);
            // Exactly one subpanel is active: a valid id shows the profile, while ObjectId.None or
            // any other invalid id shows the clan search.
            UserInfoPanel.gameObject.SetActive(user);
            ClanSearchScript.gameObject.SetActive(!user);
            if (user)
                UserInfoPanel.SetUser(id);
            else
                ClanSearchScript.ShowRecommendedClans();
        }

        public override void RestoreFromContext(WindowContext windowContext)
        {
            FillPanel(windowContext.ObjectId);
            // FillPanel has just shown recommended clans; a saved non-empty search text then
            // replaces them with that search's results.
            if (!windowContext.ObjectId.Valid && !string.IsNullOrEmpty(windowContext.SearchText))
                ClanSearchScript.ShowSearchResult(windowContext.SearchText);
        }

        public override WindowContext GetContext()
        {
            return new WindowContext
            {
                PanelType = PanelType.UserInfoAndSearch,
                ObjectId = _userId,
                SearchText = _userId.Valid ? null : ClanSearchScript.SearchString.text
            };
        }
    }
}
