/*
 * Every frame, turns the cells of the GridLayoutGroup on this object into squares whose side is
 * the rect height, less one spacing gap, shared across Rows rows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class GridLayoutCorrector : MonoBehaviour
    {
        public int Rows = 2;

        private void Update()
        {
            RectTransform rectTransform = Utils.RectTransform(gameObject);
            GridLayoutGroup layoutGroup = GetComponent<GridLayoutGroup>();

            // Only one spacing gap is taken off, which fits two rows: a height of 210 with spacing
            // 10 gives cells of 100.
            float height = (rectTransform.rect.size.y - layoutGroup.spacing.y) / Rows;

            if (height > 0f)
            {
                // Cells are rewritten only when the change exceeds one hundredth of the current
                // cell height. An exact match divides by zero, gives infinity, and is skipped.
                if (layoutGroup.cellSize.y / Mathf.Abs(layoutGroup.cellSize.y - height) < 100f)
                    layoutGroup.cellSize = new Vector2(height, height);
            }
        }
    }
} // Namespace Unity.Utils
