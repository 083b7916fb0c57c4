/*
 * UI layout group that lays its children out in a grid with a set number of columns, filling each
 * row left to right. All cells share one width, and each cell's height is that width times aspect.
 * Preferred height covers all rows, while the preferred width reported is a single cell's width. A
 * last row that is only partly filled is aligned as its own narrower block.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class VerticalLayoutWithAspectAndColumns : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_AdjustVertical;
        [SerializeField] protected float m_Aspect = 1f;
        [SerializeField] protected int m_columns = 1;

        #region #property

        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public float aspect { get { return m_Aspect; } set { SetProperty(ref m_Aspect, value); } }
        public int columns { get { return m_columns; } set { SetProperty(ref m_columns, value); } }

        #endregion

        /// <summary>
        /// Row count, rounded up. Example: 7 children in 3 columns give (2 + 7)/3 = 3 rows. columns
        /// must be at least 1 because it is the divisor.
        /// </summary>
        private int _lines { get { return (m_columns - 1 + rectChildren.Count) / m_columns; } }

        /// <summary>
        /// Example: width 340, padding 20, spacing 10 and 3 columns give (340 − 20 − 20)/3 = 100.
        /// </summary>
        private float horItemSize { get { return (rectTransform.rect.size.x - padding.horizontal - spacing*(columns - 1)) / columns; } }

        /// <summary>
        /// Clamped so that an empty grid reports only its padding.
        /// </summary>
        private float verFullSize { get { return System.Math.Max(0f, _lines * (horItemSize * aspect + spacing) - spacing) + padding.vertical; } }

        public override void CalculateLayoutInputVertical()
        {
            SetLayoutInputForAxis(verFullSize, verFullSize, verFullSize, 1);
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            var width = horItemSize;
            SetLayoutInputForAxis(width, width, width, 0);
        }

        public override void SetLayoutVertical()
        {
            var pos = Mathf.Max(padding.top, GetStartOffset(1, GetTotalPreferredSize(1) - padding.vertical));
            var childWidth = horItemSize*aspect;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];

                SetChildAlongAxis(child, 1, pos, childWidth);
                // Moves down one row only after a row fills, so the cells of a row share one y
                // position.
                if ((i + 1) % columns == 0)
                    pos += childWidth + spacing;
            }
        }

        public override void SetLayoutHorizontal()
        {
            var width = rectTransform.rect.size.x;
            var childWidth = horItemSize;
            var startPos = GetStartOffset(0, width - padding.horizontal);
            // Number of cells in the incomplete last row. Example: 7 children in 3 columns give 1.
            // It is zero when every row is full.
            var overcol = rectChildren.Count - (rectChildren.Count/columns*columns);
            var startSecLine = overcol > 0 ? GetStartOffset(0, (childWidth + spacing) * overcol - spacing) : 0f;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                // Cells in full rows start from the offset for the whole content width. Cells in
                // the last partial row start from their block's own offset. Each column then adds
                // one cell width plus spacing.
                SetChildAlongAxis(child, 0, (i < rectChildren.Count - overcol ? startPos : startSecLine) + (i % columns) * (childWidth + spacing), childWidth);
            }
        }
    }
}
