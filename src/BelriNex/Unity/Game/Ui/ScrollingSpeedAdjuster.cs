/*
 * Raises the ScrollRect scroll sensitivity to 20 on Awake, and does nothing when no ScrollRect is
 * attached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class ScrollingSpeedAdjuster : MonoBehaviour
    {
        private void Awake()
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            if (scrollRect != null)
            {
                scrollRect.scrollSensitivity = 20;
            }
        }
    }
}
