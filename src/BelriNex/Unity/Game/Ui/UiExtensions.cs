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

        public static void SetPivotAndAnchors(this RectTransform rect, Vector2 point)
        {
            rect.pivot = point;
            rect.anchorMin = point;
            rect.anchorMax = point;
        }

        /// <summary>
        /// Moves the rect so that its pivot lands on the local position.
        /// </summary>
        public static void SetPositionOfPivot(this RectTransform rect, Vector2 position)
        {
            rect.localPosition = new Vector3(position.x, position.y, rect.localPosition.z);
        }

        /// <summary>
        /// Resizes the rect around its pivot, whatever its anchors.
        /// </summary>
        public static void SetSize(this RectTransform rect, Vector2 size)
        {
            var delta = size - rect.rect.size;
            rect.offsetMin -= new Vector2(delta.x * rect.pivot.x, delta.y * rect.pivot.y);
            rect.offsetMax += new Vector2(delta.x * (1f - rect.pivot.x), delta.y * (1f - rect.pivot.y));
        }

        /// <summary>
        /// The rect in screen pixels, for a screen-space overlay canvas.
        /// </summary>
        public static Rect ScreenRect(this RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            var min = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
            var max = RectTransformUtility.WorldToScreenPoint(null, corners[2]);
            return new Rect(min, max - min);
        }
    }
}
