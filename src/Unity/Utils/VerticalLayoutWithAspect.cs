/*
 * UI layout group that stacks its children vertically. Each child is as wide as the content area
 * and its height is that width times aspect, with spacing between children. The preferred height
 * is the whole stack's height. When adjustVertical is set and the stack would be taller than the
 * container, the height available is split evenly among the children, and each width becomes that
 * height divided by aspect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class VerticalLayoutWithAspect : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_AdjustVertical;
        [SerializeField] protected float m_Aspect = 1f;
        
        #region #property

        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public float aspect { get { return m_Aspect; } set { SetProperty(ref m_Aspect, value); } }
        public bool adjustVertical { get { return m_AdjustVertical; } set { SetProperty(ref m_AdjustVertical, value); } }

        #endregion

        private float FullVertical
        {
            get
            {
                var width = rectTransform.rect.size.x;
                // Example: width 220, horizontal padding 20, aspect 0.5, spacing 10, three
                // children and vertical padding 10 give (100 + 10)·3 + 10 = 340. Removing the
                // trailing spacing leaves 330.
                float size = ((width - padding.horizontal)*aspect + spacing)*rectChildren.Count + padding.vertical;
                if (rectChildren.Count > 0) size -= spacing;
                return size;
            }
        }

        /// <summary>
        /// This is the per-item height that fits every child into the container; with no children,
        /// the divisor is clamped to 1. Example: height 330, padding 10, spacing 10 and three
        /// children give 330/3 − 10 = 100.
        /// </summary>
        private float VertFromVert
        { get { return (rectTransform.rect.size.y - padding.vertical + spacing)/System.Math.Max(1, rectChildren.Count) - spacing; } }

        private float HorFromVert { get { return VertFromVert/aspect + padding.horizontal; } }

        public override void CalculateLayoutInputVertical()
        {
            var fullSize = FullVertical;
            if (m_AdjustVertical)
            {
                var maxVertical = rectTransform.rect.size.y;
                if (fullSize > maxVertical) fullSize = maxVertical;
            }
            SetLayoutInputForAxis(fullSize, fullSize, fullSize, 1);
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            var width = rectTransform.rect.size.x;
            if (m_AdjustVertical)
            {
                var maxVertical = rectTransform.rect.size.y;
                var curVertical = FullVertical;
                if (curVertical > maxVertical)
                    width = HorFromVert;
            }
            SetLayoutInputForAxis(width, width, width, 0);
        }

        public override void SetLayoutVertical()
        {
            var width = rectTransform.rect.size.x;
            // Starts at the top padding or at the alignment offset, whichever is larger, so the
            // stack never begins above the padding.
            var pos = Mathf.Max(padding.top, GetStartOffset(1, GetTotalPreferredSize(1) - padding.vertical));
            var childWidth = (width - padding.horizontal)*aspect;
            if (m_AdjustVertical) childWidth = System.Math.Min(childWidth, VertFromVert);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];

                SetChildAlongAxis(child, 1, pos, childWidth);
                pos += childWidth + spacing;
            }
        }

        public override void SetLayoutHorizontal()
        {
            var width = rectTransform.rect.size.x;
            var childWidth = width - padding.horizontal;
            if (m_AdjustVertical) childWidth = System.Math.Min(childWidth, VertFromVert / aspect);
            // GetStartOffset places the possibly narrowed column within the content area according
            // to childAlignment.
            var startPos = GetStartOffset(0, childWidth);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                SetChildAlongAxis(child, 0, startPos, childWidth);
            }
        }
    }
}
