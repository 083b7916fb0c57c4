/*
 * Shows a league image in Icon through ClanIconHelper.SetLeagueImage, and does nothing when Icon
 * is unset.
 */
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    using Home;

    public class ClanLeagueIcon : MonoBehaviour
    {
        public UI.Image Icon;

        public void Set(int league)
        {
            if (Icon != null)
            {
                ClanIconHelper.SetLeagueImage(Icon, league);
            }
        }
    }
}
