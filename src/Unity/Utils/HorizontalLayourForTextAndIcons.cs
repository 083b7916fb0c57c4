using System;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    /// <summary>
    /// Layout Group controller that arranges the placement of items horizontally.
    /// </summary>
    public class HorizontalLayourForTextAndIcons : LayoutGroup
    {
        #region Private Variables

        [SerializeField]
        protected float m_Spacing;
        [SerializeField]
        protected bool m_expandMain = false;
        [SerializeField]
        protected GameObject m_mainElement;
        [SerializeField]
        protected float m_Aspect = 1;
        [SerializeField]
        protected float m_Ratio = 1;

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
        /// The Ratio of arranging UI elements.
        /// </summary>
        public float IconsRatio
        {
            get { return m_Ratio; }
            set { SetProperty(ref m_Ratio, value); }
        }

        public bool ExpandMain
        {
            get { return m_expandMain; }
            set { SetProperty(ref m_expandMain, value); }
        }

        public GameObject MainElement
        {
            get { return m_mainElement; }
            set { SetProperty(ref m_mainElement, value); }
        }

        #region Methods

        /// <summary>
        /// Calculate the layout element properties for this layout element along the horizontal axis.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            float maxWidth = 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                if (!child.gameObject.activeSelf)
                    continue;

                float childWidth;
                if (child.gameObject != MainElement)
                {
                    // Each icon is height * aspect * IconsRatio wide. For example, height 40,
                    // aspect 1 and ratio 0.5 give 20.
                    childWidth = height * aspect;
					childWidth *= IconsRatio;
                }
                else
                {
                    // The main element gets what is left after the padding and, for each other
                    // child, an icon width plus one spacing. With width 300, padding 10 + 10,
                    // height 40, aspect 1, ratio 1, spacing 5 and 3 children, that is 300 - 20 -
                    // 45 * 2 = 190.
                    float restWidth = width - padding.left - padding.right - (height * aspect * IconsRatio + spacing) * (rectChildren.Count - 1);
                    // With ExpandMain off, the main element keeps its preferred width but never
                    // exceeds the remaining width.
                    if (ExpandMain)
                        childWidth = restWidth;
                    else
                        childWidth = Math.Min(LayoutUtility.GetPreferredWidth(child), restWidth);
                }

                // The reported width is the plain sum of child widths, with no spacing or padding
                // added.
                maxWidth += childWidth;
            }

            // Minimum, preferred and flexible width are all set to the same value.
            SetLayoutInputForAxis(maxWidth, maxWidth, maxWidth, 0);
        }
        
        /// <summary>
        /// Calculate the layout element properties for this layout element along the vertical axis.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            // The vertical size mirrors the current rect height, so the group never asks its
            // parent for a different height.
            float max = rectTransform.rect.size.y;
            SetLayoutInputForAxis(max, max, max, 1);
        }

        /// <summary>
        /// This is called by the layout system.
        /// Used to actually set the horizontal positions and widths of the child layout elements.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            float width = rectTransform.rect.size.x;
            float height = rectTransform.rect.size.y;

            // Placement starts at the left padding, or further right if the alignment shifts the
            // content.
            float pos = Mathf.Max(padding.left, GetStartOffset(0, GetTotalPreferredSize(0) + spacing * (rectChildren.Count - 1)));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                if (!child.gameObject.activeSelf)
                    continue;

                float childWidth;
                if (child.gameObject != MainElement)
                {
                    childWidth = height * aspect;
                    childWidth *= IconsRatio;
                }
                else
                {
                    float restWidth = width - padding.left - padding.right - (height * aspect * IconsRatio + spacing) * (rectChildren.Count - 1);
                    if (ExpandMain)
                        childWidth = restWidth;
                    else
                        childWidth = Math.Min(LayoutUtility.GetPreferredWidth(child), restWidth);
                }

                SetChildAlongAxis(child, 0, pos, childWidth);
                pos += childWidth + spacing;
            }
        }

        /// <summary>
        /// This is called by the layout system.
        /// Used to actually set the vertical positions and heights of the child layout elements.
        /// </summary>
        public override void SetLayoutVertical()
        {
            float height = rectTransform.rect.size.y;
            float maxHeight = height - padding.vertical;

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                if (!child.gameObject.activeSelf)
                    continue;

                // The main element takes the full inner height. Icons are scaled by IconsRatio,
                // and each child is aligned on its own by childAlignment.
                float childHeight = maxHeight;
                if (child.gameObject != MainElement)
                    childHeight *= IconsRatio;
				float pos = GetStartOffset(1, childHeight);
                SetChildAlongAxis(child, 1, pos, childHeight);
            }
        }
        #endregion
    }
} // Namespace Unity.Utils
