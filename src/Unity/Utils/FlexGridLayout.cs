/*
 * A UI layout group that arranges children in a grid, all of them the same size. There is a fixed
 * number of Lines across one axis and as many items as needed along the Direction axis. Item size
 * is the free space shared among the items on each axis, optionally shrunk to keep a width to
 * height Ratio. Fitter can make the group report a preferred size on one axis, derived from the
 * item size on the other. CalculateLayoutInputVertical relies on the horizontal pass having
 * already filled rectChildren through its base call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
    public class FlexGridLayout : LayoutGroup
    {
        [SerializeField] private GridLayoutGroup.Axis _direction;

        [SerializeField] private Vector2 _spacing;

        [SerializeField] private FlexGridFitter _fitter;

        [SerializeField] private GridLayoutGroup.Axis _startAxis;
        
        [SerializeField] private float _ratio = 1f;

        [SerializeField] private int _lines = 1;

        public GridLayoutGroup.Axis Direction
        {
            get { return _direction; }
            set { SetProperty(ref _direction, value); }
        }

        public float Ratio
        {
            get { return _ratio; }
            set { SetProperty(ref _ratio, value); }
        }

        public Vector2 Spacing
        {
            get { return _spacing; }
            set { SetProperty(ref _spacing, value); }
        }

        public int Lines
        {
            get { return _lines; }
            set { SetProperty(ref _lines, value); }
        }

        public FlexGridFitter Fitter
        {
            get { return _fitter; }
            set { SetProperty(ref _fitter, value); }
        }

        public GridLayoutGroup.Axis StartAxis
        {
            get { return _startAxis; }
            set { SetProperty(ref _startAxis, value); }
        }
        
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            this.SetLayoutSize(0);
        }

        public override void CalculateLayoutInputVertical()
        {
            this.SetLayoutSize(1);
        }

        public override void SetLayoutHorizontal()
        {
            this.SetChildLayout(0);
        }

        public override void SetLayoutVertical()
        {
            this.SetChildLayout(1);
        }
        
        private Vector2 ItemSize(bool useRatio)
        {
            var itemSize = Utils.RectTransform(this).rect.size;
            
            itemSize.x = itemSize.x - padding.horizontal;
            itemSize.y = itemSize.y - padding.vertical;
            
            // Subtracts the gaps between items and splits the rest: 400 wide with 4 items and
            // spacing 10 gives (400 - 30) / 4 = 92.5 per item.
            for (var i = 0; i != 2; i++)
            {
                var numItemsAlongThisAxis = ItemsAlongAxis(i);
                itemSize[i] = numItemsAlongThisAxis > 0 ? (itemSize[i] - ((numItemsAlongThisAxis - 1) * _spacing[i])) / numItemsAlongThisAxis : 0f;
            }
            
            // The smaller dimension wins: a 100 by 100 cell with Ratio 2 would need width 200, so
            // the height becomes 50 and the item is 100 by 50.
            if (useRatio && _ratio > Mathf.Epsilon)
            {
                float w = itemSize.y * _ratio;
                if (w > itemSize.x)
                {
                    itemSize.y = itemSize.x / _ratio;
                }
                else
                {
                    itemSize.x = w;
                }
            }

            return itemSize;
        }

        private int MainAxis()
        {
            return Direction == GridLayoutGroup.Axis.Horizontal ? 0 : 1; 
        }

        private void SetLayoutSize(int axis)
        {
            var size = this.AxisPadding(axis);
            // Only the axis named by the fitter gets a content-based size; the other axis reports
            // just its padding.
            if (_fitter == (axis == 0 ? FlexGridFitter.HorizontalFromVertical : FlexGridFitter.VerticalFromHorizontal))
            {
                // The item size is taken from the opposite axis and converted through Ratio: width
                // is height times Ratio, and height is width divided by it.
                var itemSize = ItemSize(false)[1 - axis];
                if (_ratio > Mathf.Epsilon)
                {
                    if (axis == 0)
                        itemSize *= _ratio;
                    else
                        itemSize /= _ratio;
                }
                
                var numItemsAlongThisAxis = ItemsAlongAxis(axis);
                size += (numItemsAlongThisAxis * itemSize) + (_spacing[axis] * (numItemsAlongThisAxis - 1));
            }

            this.SetLayoutInputForAxis(size, size, 0f, axis);
        }

        private float AxisPadding(int axis)
        {
            return
                axis == 0 ? padding.horizontal :
                    padding.vertical;
        }

        private int ItemsAlongAxis (int axis) {
            // The Direction axis holds the child count divided by Lines, rounded up, and the other
            // axis holds Lines; 7 children in 2 lines give 4 along the main axis.
            return axis == MainAxis() ? (rectChildren.Count + _lines - 1) / _lines : _lines;
        }
        
        
        private void SetChildLayout(int axis)
        {
            Vector2 itemSize = ItemSize(true);
            float size = itemSize[axis];
            float size2;
            
            float pos =
                axis == 0 ? padding.left :
                    padding.top;
            
            var numItemsAlongThisAxis = ItemsAlongAxis(axis);
            float itemsSum = numItemsAlongThisAxis * size + (numItemsAlongThisAxis - 1) * _spacing[axis];
            
            var childRect = Utils.RectTransform(this).rect;
            size2 = childRect.size[axis] - this.AxisPadding(axis);
            
            var anchorValue = GetAnchor(childAlignment, axis);

            // Alignment shifts the block of items by none, half or all of the free space.
            pos += (size2 - itemsSum) * anchorValue * 0.5f;

            float spacingX = size + _spacing[axis];
            var startAxis = (int)_startAxis;
            var itemsAlongStart = ItemsAlongAxis(startAxis);
            for (var i = 0; i != rectChildren.Count; ++i) {
                var rect = rectChildren[i];
                // Along StartAxis the index wraps every itemsAlongStart items, and across it the
                // line number grows; with 4 per line, child 5 is at position 1 on both axes.
                var startAxisPosition = startAxis != axis ? i / itemsAlongStart : i % itemsAlongStart;

                SetChildAlongAxis(rect, axis, pos + startAxisPosition * spacingX, size);
            }
        }
        
        
        private static int GetAnchor(TextAnchor textAnchor, int axis)
        {
            var val = (int)textAnchor;
            // TextAnchor values run row by row from upper left to lower right, three per row. The
            // remainder gives the column and the quotient the row, so MiddleCenter, 4, gives 1 on
            // both axes.
            return axis == 0 ? val % 3 : val / 3; 
        }

    }
}
