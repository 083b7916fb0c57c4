using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
    public static class MineBuildingUtils
    {
        /// <summary>
        /// A mine's capacity comes from its level description, which the model and the resource
        /// panels read on demand; the client keeps no copy of it, so a built or upgraded mine
        /// leaves nothing to refresh.
        /// </summary>
        public static void UpdateMaxMinesCapacity(this MineBuilding mine)
        {
        }
    }
}
