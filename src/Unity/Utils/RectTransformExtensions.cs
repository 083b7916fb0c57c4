using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    /// <summary>
    /// Sizes of a RectTransform in its own units, and the edges of a UI object in world space.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rt) { return rt.rect.width; }
        public static float GetHeight(this RectTransform rt) { return rt.rect.height; }
        public static Vector2 GetSize(this RectTransform rt) { return rt.rect.size; }

        public static void SetWidth(this RectTransform rt, float width)
        {
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public static void SetSize(this RectTransform rt, Vector2 size)
        {
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }

        /// <summary>Puts the pivot and both anchors at the same point of the parent.</summary>
        public static void SetPivotAndAnchors(this RectTransform rt, Vector2 point)
        {
            rt.pivot = point;
            rt.anchorMin = point;
            rt.anchorMax = point;
        }

        /// <summary>Moves the object so its pivot lands on the given point of the parent's space.</summary>
        public static void SetPositionOfPivot(this RectTransform rt, Vector2 position)
        {
            rt.localPosition = new Vector3(position.x, position.y, rt.localPosition.z);
        }

        /// <summary>The rectangle the object covers in world space, which is the screen for an overlay canvas.</summary>
        public static Rect ScreenRect(this RectTransform rt)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        public static float LeftWorld(this GameObject obj) { return WorldMin(obj).x; }
        public static float RightWorld(this GameObject obj) { return WorldMax(obj).x; }
        public static float BottomWorld(this GameObject obj) { return WorldMin(obj).y; }
        public static float TopWorld(this GameObject obj) { return WorldMax(obj).y; }
        public static float WidthWorld(this GameObject obj) { return WorldMax(obj).x - WorldMin(obj).x; }
        public static float HeightWorld(this GameObject obj) { return WorldMax(obj).y - WorldMin(obj).y; }
        public static Vector3 CenterWorld(this GameObject obj) { return (WorldMin(obj) + WorldMax(obj)) / 2f; }

        private static Vector3 WorldMin(GameObject obj) { return Vector3.Min(Corner(obj, 0), Corner(obj, 2)); }
        private static Vector3 WorldMax(GameObject obj) { return Vector3.Max(Corner(obj, 0), Corner(obj, 2)); }

        private static Vector3 Corner(GameObject obj, int index)
        {
            var rt = obj.transform as RectTransform;
            if (rt == null)
                return obj.transform.position;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return corners[index];
        }

        /// <summary>
        /// Stretches the image over its parent and lets the sprite's borders stick out of it, so the
        /// sprite's inner part covers the parent exactly. Axis 0 or 1 places one axis only, -1 both.
        /// </summary>
        public static void PlaceSpriteBorders(this Image image, int axis = -1)
        {
            var sprite = image.overrideSprite;
            if (sprite == null)
                return;
            var rt = image.rectTransform;
            var border = sprite.border / image.pixelsPerUnit;
            var anchorMin = rt.anchorMin;
            var anchorMax = rt.anchorMax;
            var offsetMin = rt.offsetMin;
            var offsetMax = rt.offsetMax;
            if (axis != 1)
            {
                anchorMin.x = 0f; anchorMax.x = 1f;
                offsetMin.x = -border.x; offsetMax.x = border.z;
            }
            if (axis != 0)
            {
                anchorMin.y = 0f; anchorMax.y = 1f;
                offsetMin.y = -border.y; offsetMax.y = border.w;
            }
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
        }
    }
}
