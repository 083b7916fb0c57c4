/*
 * Extension methods that move a ScrollRect by world-space distances instead of normalized
 * positions. CenterToItem measures the target's midpoint from the content's bottom or left edge
 * and passes the result to SetScrollPositionFromBottom or SetScrollPositionFromLeft. Those divide
 * the distance by the scrollable range, which is content size minus viewport size, and clamp the
 * result to 0..1. ScrollPositionFromBottom reads the current offset in the same units.
 */
using Common.Nexus;
using UnityEngine.UI;

namespace Unity.Utils
{
    public static class ScrollExtensions
    {
        public static void CenterToItem(this ScrollRect scroll, UnityEngine.RectTransform target)
        {
            if (scroll.vertical)
            {
                float min = target.gameObject.BottomWorld();
                float max = target.gameObject.TopWorld();
                float c = (min + max) / 2f;
                float cb = scroll.content.gameObject.BottomWorld();
                float ch = scroll.viewport.gameObject.HeightWorld();
                // Example: the target centre is 500 units above the content bottom and the
                // viewport is 300 high, so dif = 500 - 200 = 300. The viewport bottom then sits
                // 300 up, which places the target two-thirds of the way up the viewport rather
                // than at its centre.
                float dif = c - cb - ch * 2f / 3f;
                scroll.SetScrollPositionFromBottom(dif);
            }

            if (scroll.horizontal)
            {
                float min = target.gameObject.LeftWorld();
                float max = target.gameObject.RightWorld();
                float c = (min + max) / 2f;
                float cb = scroll.content.gameObject.LeftWorld();
                float ch = scroll.viewport.gameObject.WidthWorld();
                // The same two-thirds rule applies here, measured from the viewport's left edge.
                float dif = c - cb - ch * 2f / 3f;
                scroll.SetScrollPositionFromLeft(dif);
            }
        }

        public static float ScrollPositionFromBottom(this ScrollRect scroll)
        {
            float vb = scroll.viewport.gameObject.BottomWorld();
            float cb = scroll.content.gameObject.BottomWorld();
            return vb - cb;
        }

        public static void SetScrollPositionFromBottom(this ScrollRect scroll, float pos)
        {
            float ch = scroll.content.gameObject.HeightWorld();
            float vh = scroll.viewport.gameObject.HeightWorld();
            // Content that fits within the viewport, with a 1-unit tolerance, has no range to
            // scroll and would divide by near zero, so the position is pinned to 1. Example:
            // content 1000 and viewport 400 give a range of 600, and pos 300 maps to 0.5.
            if (ch <= vh + 1f)
            {
                scroll.verticalNormalizedPosition = 1f;
            }
            else
            {
                scroll.verticalNormalizedPosition = MathUtils.Clamp01(pos / (ch - vh));
            }
        }

        public static void SetScrollPositionFromLeft(this ScrollRect scroll, float pos)
        {
            float ch = scroll.content.gameObject.WidthWorld();
            float vh = scroll.viewport.gameObject.WidthWorld();
            if (ch <= vh + 1f)
            {
                scroll.horizontalNormalizedPosition = 1f;
            }
            else
            {
                scroll.horizontalNormalizedPosition = MathUtils.Clamp01(pos / (ch - vh));
            }
        }
    }
}
