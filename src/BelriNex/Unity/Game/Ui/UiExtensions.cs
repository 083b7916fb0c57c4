using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Small helpers the screens use on UI elements.
    /// </summary>
    public static class UiExtensions
    {
        public static Color ChangeAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        /// <summary>
        /// Greys the image out, or gives it its normal look back.
        /// </summary>
        public static void SetDisabledImage(this Image image, bool disabled)
        {
            var color = disabled ? ColorUtils.ColorInactive : ColorUtils.ColorNormal;
            color.a = image.color.a;
            image.color = color;
        }
    }
}
