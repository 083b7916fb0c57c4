/*
 * Switches a laboratory status widget between an idle marker and a progress view, and feeds values
 * to the progress bar.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using UnityEngine;
    using UnityEngine.UI;

    using global::Unity.Localization;

	public class LaboratoryTimer : MonoBehaviour
	{
        public GameObject Idle;
	    public GameObject NormalContainer;
        public Image TimerIcon;
	    public BuildingProgressBar ProgressBar;

        /// <summary>
        /// Both parts start hidden until the first UpdateInfo call.
        /// </summary>
        public void Start()
        {
            if (Idle != null)
            {
                Idle.SetActive(false);
            }
            if (NormalContainer != null)
            {
                NormalContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Idle is shown only when idle is true and maxDone is false, and the progress view only
        /// when idle is false, so idle with maxDone set hides both. SetActive and the sprite are
        /// touched only when the value differs, and the bar and icon are updated only while the
        /// progress view is on.
        /// </summary>
        public void UpdateInfo(bool maxDone, bool idle, float percent, string text, Sprite iconSprite = null)
        {
            var ison = idle && !maxDone;
            if (Idle != null && Idle.activeSelf != ison)
            {
                Idle.SetActive(ison);
            }
            ison = !idle;
            if (NormalContainer != null && NormalContainer.activeSelf != ison)
            {
                NormalContainer.SetActive(ison);
            }
            if (ison)
            {
                if (ProgressBar != null)
                {
                    ProgressBar.UpdateInfo(percent, text);
                }

                if (iconSprite != null && TimerIcon != null && TimerIcon.sprite != iconSprite)
                {
                    TimerIcon.sprite = iconSprite;
                }
            }
        }
	}
}
