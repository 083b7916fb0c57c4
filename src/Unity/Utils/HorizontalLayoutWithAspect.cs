using System;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    /// <summary>
    /// Layout Group controller that arranges the placement of items horizontally.
    /// </summary>
    public class HorizontalLayoutWithAspect : LayoutGroup
    {
        #region Private Variables
        
        [SerializeField]
        protected float m_Spacing;
        [SerializeField]
        protected bool m_AdjustHorizontal;
        [SerializeField]
        protected float m_Aspect = 1;

        /// <summary>
        /// A negative value means every child is counted.
        /// </summary>
        private int _counted = -1;

        #endregion

        /// <summary>
        /// The spacing to use between layout elements in the layout group.
        /// </summary>
        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        
        /// <summary>
        /// The aspect ration of controlled UI elements.
        /// </summary>
        public float aspect
        {
            get { return m_Aspect; }
            set { SetProperty(ref m_Aspect, value); }
        }

        /// <summary>
        /// Should the layout adjust width of controlled UI elements to fit into rectangle.
        /// </summary>
        public bool adjustHorizontal { get { return m_AdjustHorizontal; } set { SetProperty(ref m_AdjustHorizontal, value); } }

        /// <summary>
        /// Number of children that participate in layout.
        /// Set it below 0 if layout should use all children.
        /// </summary>
        public int CountedChildren
        {
            get { return _counted; }
            set { _counted = value; }
        }

        private float FullHorizontal
        {
            get
            {
                float height = rectTransform.rect.size.y;
                int num = _counted < 0 ? rectChildren.Count : _counted;
                // Each item is (inner height * aspect) wide, with spacing between items and
                // padding around them. Height 50, vertical padding 10, aspect 1, spacing 5, 3
                // items and no horizontal padding give (40 + 5) * 3 - 5 = 130.
                float width = ((height - padding.vertical) * aspect + spacing) * num + padding.horizontal;

                // Spacing goes only between items, so with zero items the width is just the
                // padding.
                if (num > 0)
                    width -= spacing;

                return width;
            }
        }

        private float HorFromHor
        {
            get
            {
                // Even share of the inner width. Adding one spacing before dividing accounts for n
                // - 1 gaps: width 130, spacing 5 and 3 children give 135 / 3 - 5 = 40. Max(1, ...)
                // keeps zero children from dividing by zero.
                return (rectTransform.rect.size.x - padding.horizontal + spacing) / Mathf.Max(1, rectChildren.Count) - spacing;
            }
        }

        private float VertFromHor
        {
            get
            {
                // The height that keeps the aspect for that shared width, plus vertical padding.
                return HorFromHor / aspect + padding.vertical;
            }
        }

        #region Methods

        /// <summary>
        /// Calculate the layout element properties for this layout element along the horizontal axis.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            float full = FullHorizontal;
            // With adjustHorizontal on, the preferred width never exceeds the current rect width.
            if (m_AdjustHorizontal)
            {
                float max = rectTransform.rect.size.x;
                if (full > max)
                    full = max;
            }

            float fullWidth = full;
            SetLayoutInputForAxis(fullWidth, fullWidth, fullWidth, 0);
        }
        
        /// <summary>
        /// Calculate the layout element properties for this layout element along the vertical axis.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            float max = rectTransform.rect.size.y;
            if (m_AdjustHorizontal)
            {
                float full = FullHorizontal;
                // When the items overflow the width, the preferred height shrinks so that the
                // aspect is kept.
                if (full > rectTransform.rect.size.x)
                    max = VertFromHor;
            }

            SetLayoutInputForAxis(max, max, max, 1);
        }

        /// <summary>
        /// This is called by the layout system.
        /// Used to actually set the horizontal positions and widths of the child layout elements.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            float height = rectTransform.rect.size.y;

            float pos = Mathf.Max(padding.left, GetStartOffset(0, GetTotalPreferredSize(0) - padding.horizontal));
            // The width comes from the inner height. When adjusting, it is capped at the even
            // share of the rect.
            float width = (float)(height - padding.vertical) * aspect;
            if (m_AdjustHorizontal)
                width = Math.Min(width, HorFromHor);

            // Placement always uses every child. CountedChildren only affects the reported
            // preferred width.
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];

                SetChildAlongAxis(child, 0, pos, width);
                pos += width + spacing;
            }
        }

        /// <summary>
        /// This is called by the layout system.
        /// Used to actually set the vertical positions and heights of the child layout elements.
        /// </summary>
        public override void SetLayoutVertical()
        {
            float height = rectTransform.rect.size.y;

            float itemHeight = height - padding.vertical;
            
            if (m_AdjustHorizontal)
            {
                // The height shrinks together with the capped width, so the aspect is kept.
                itemHeight = Math.Min(itemHeight, HorFromHor / aspect);
            }
            // All items share one vertical offset because they all have the same height.
            float pos = GetStartOffset(1, itemHeight);

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];

                SetChildAlongAxis(child, 1, pos, itemHeight);
            }
        }
        #endregion
    }
} // Namespace Unity.Utils
