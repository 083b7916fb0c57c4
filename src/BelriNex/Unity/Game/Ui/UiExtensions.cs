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

        public static void SetSize(this RectTransform rect, Vector2 size)
        {
            var delta = size - rect.rect.size;
            rect.offsetMin -= new Vector2(delta.x * rect.pivot.x, delta.y * rect.pivot.y);
            rect.offsetMax += new Vector2(delta.x * (1f - rect.pivot.x), delta.y * (1f - rect.pivot.y));
        }
    }
}
