/*
 * Updates a progress bar's label and slider, writing to the UI only when the text changes or the
 * percent moves by more than 0.005. The initial -1 forces the first update for any percent in the
 * usual range.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using System;
    using Model.Types;
    using Model.User;
    using global::Unity.Utils;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class BuildingProgressBar : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Slider ProgresSlider;

        private string _lastText;
        private float _lastPercent = -1.0f;

        public void UpdateInfo(float percent, string text)
        {
            if (_lastText != text)
            {
                _lastText = text;
                Text.text = text;
            }

            // Example: a change from 0.5 to 0.503 is skipped, while 0.5 to 0.51 updates the
            // slider.
            if (Math.Abs(_lastPercent - percent) > 0.005f)
            {
                _lastPercent = percent;
                ProgresSlider.value = percent;
            }
        }
    }
}
