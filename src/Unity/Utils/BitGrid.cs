/*
 * Keeps a 2D grid of integer bit flags, stored row by row in one array with a hidden border of
 * Padding cells on every side, and offers drawing, queries and neighbour tests on it. Every
 * coordinate-based member goes through GetIndex, which shifts x and y by the padding and accepts
 * cells up to Padding outside Width and Height. Point, Fill and Rect OR a mask into cells and fold
 * each written index and mask into Hash. The GetPointsBy methods enumerate visible cells lazily.
 * The line and corner checks read neighbours by stepping the flat index by 1 along x and by the
 * padded row width along y, with y increasing upward.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Unity.Utils
{
    public class BitGrid
    {
        /// <summary>
        /// Bit flags naming cells around a centre cell, as returned by the GetCorner methods; Up
        /// means y + 1 and Down means y - 1. Names without a 1 suffix are the eight direct
        /// neighbours. Names with it lie two cells away on the ring of a 5 x 5 block, so the 24
        /// flags cover that block without its centre.
        /// </summary>
        [Flags]
        public enum Side
        {
            None   = 0,
            Left   = 1 << 0,
            Right  = 1 << 1,
            Up     = 1 << 2, 
            Down   = 1 << 3,
            LeftUp = 1 << 4,
            LeftDown = 1 << 5, 
            RightUp = 1 << 6, 
            RightDown = 1 << 7,
            /// <summary>
            /// Left1 is (x - 2, y), LeftLeftUp1 is (x - 2, y + 1) and LeftUpUp1 is (x - 1, y + 2),
            /// as read by GetCorner24Type.
            /// </summary>
            Left1  = 1 << 8,
            Right1 = 1 << 9,
            Up1    = 1 << 10,
            Down1  = 1 << 11,
            LeftUp1 = 1 << 12,
            LeftLeftUp1 = 1 << 13,
            LeftUpUp1 = 1 << 14,
            LeftDown1 = 1 << 15,
            LeftLeftDown1 = 1 << 16,
            LeftDownDown1 = 1 << 17,
            RightUp1 = 1 << 18,
            RightRightUp1 = 1 << 19,
            RightUpUp1 = 1 << 20,
            RightDown1 = 1 << 21,
            RightRightDown1 = 1 << 22,
            RightDownDown1 = 1 << 23
        }

        /// <summary>
        /// Extra cells on each side. Writes up to 10 cells outside the visible grid land in the
        /// array instead of being dropped, and neighbour reads up to two cells out stay inside it
        /// even though the corner methods range-check only one cell.
        /// </summary>
        private const int Padding = 10;

        /// <summary>
        /// Holds (Width + 20) * (Height + 20) ints row by row; _maxX is the padded row width and so
        /// the index step between y and y + 1.
        /// </summary>
        private readonly int[] _cells;
        private readonly int _maxX;
        private readonly int _maxY;

        public BitGrid(int maxX, int maxY)
        {
            // Example: BitGrid(5, 4) gives a 25 x 24 padded array of 600 cells, with visible cell
            // (0, 0) at index 10 * 25 + 10 = 260.
            _maxX = maxX + Padding*2;
            _maxY = maxY + Padding*2;
            _cells = new int[_maxY*_maxX];
            // Hash starts at 17 here and after Clear, so two grids built by the same sequence of
            // writes end with the same Hash.
            Hash = 17;
        }

        public int Width
        {
            get { return _maxX - Padding*2; }
        }

        public int Height
        {
            get { return _maxY - Padding*2; }
        }

        public int Hash { get; private set; }

        /// <summary>
        /// Counts padded cells, not Width * Height: 600 for a 5 x 4 grid.
        /// </summary>
        public int Length { get { return _cells.Length; } }

        /// <summary>
        /// Out-of-range reads return 0 and out-of-range writes are ignored. In range means inside
        /// the padded area, so (-1, 0) is readable. Setting a cell here replaces its value and does
        /// not change Hash.
        /// </summary>
        public int this[int x, int y]
        {
            get
            {
                int index;
                return GetIndex(x, y, out index) ? _cells[index] : 0;
            }
            set
            {
                int index;
                if (GetIndex(x, y, out index))
                    _cells[index] = value;
            }
        }

        /// <summary>
        /// Zeroes the padding too and resets Hash to its starting value.
        /// </summary>
        public void Clear()
        {
            Hash = 17;
            Array.Clear(_cells, 0, _cells.Length);
        }

        /// <summary>
        /// ORs mask into one cell and leaves its other bits; coordinates outside the padded area do
        /// nothing and leave Hash alone.
        /// </summary>
        public void Point(int x, int y, int mask)
        {
            int index;
            if (!GetIndex(x, y, out index)) return;
            _cells[index] |= mask;
            // Hash depends on the order of writes, not only on the resulting cells: drawing the
            // same cells in another order, or twice, gives a different value.
            Hash = Hash * 31 + (index ^ mask); 
        }

        /// <summary>
        /// ORs mask into the w x h block whose lower-left cell is (x, y). Only the two opposite
        /// corners are range-checked, which covers the block for positive sizes, and if either lies
        /// outside the padded area nothing is drawn. Example: Fill(2, 3, 3, 2, m) marks x 2..4 on
        /// rows 3 and 4.
        /// </summary>
        public void Fill(int x, int y, int w, int h, int mask)
        {
            int index, toIndex;
            if (!GetIndex(x, y, out index) ||
                !GetIndex(x + w - 1, y + h - 1, out toIndex))
                return;
            while (h-- > 0)
            {
                // i starts one before the row so the pre-increment lands on the first cell; index
                // then moves up one padded row for the next pass.
                var i = index - 1;
                index += _maxX;
                for (var k = 0; k < w; k++)
                {
                    _cells[++i] |= mask;
                    Hash = Hash*31 + (i ^ mask);
                    
                }
            }
        }

        /// <summary>
        /// ORs mask into the outline of the w x h block at (x, y), with the same two-corner range
        /// check as Fill.
        /// </summary>
        public void Rect(int x, int y, int w, int h, int mask)
        {
            int index, toIndex;
            if (!GetIndex(x, y, out index) ||
                !GetIndex(x + w - 1, y + h - 1, out toIndex))
                return;
            // First pass: i walks the bottom row and j the top row (toIndex - w + 1 is the
            // top-left cell), marking only the w - 2 cells between the corners.
            int i = index;
            int j = toIndex - w + 1;
            int c = w - 2;
            while (c-- > 0)
            {
                _cells[++i] |= mask; Hash = Hash * 31 + (i ^ mask);
                _cells[++j] |= mask; Hash = Hash * 31 + (j ^ mask);
            }
            // Second pass: i and j climb the left and right columns for all h rows, which also
            // marks the four corners. Example: w = 4, h = 3 marks 2 + 2 + 3 * 2 = 10 cells. With w
            // = 1 or h = 1 the two sides coincide, so those cells are ORed and hashed twice.
            i = index; 
            j = index + w - 1; 
            c = h;
            while (c-- > 0)
            {
                _cells[i] |= mask; Hash = Hash * 31 + (i ^ mask);
                _cells[j] |= mask; Hash = Hash * 31 + (j ^ mask);
                i += _maxX; j += _maxX;
            }
        }

        /// <summary>
        /// Lazily yields (x, y) of visible cells having any bit of mask, reading cells at
        /// enumeration time, row by row from y = margin upward. margin trims that many cells from
        /// every edge, so x runs from margin to Width - margin - 1; padding cells are never
        /// returned.
        /// </summary>
        public  IEnumerable<KeyValuePair<int, int>> GetPointsByMask(int mask, int margin = 0)
        {
            var w = Width - margin;
            var h = Height - margin;
            for (var y = margin; y < h; y++)
            {
                // Flat index of the cell just before (margin, y), so the ++index in the loop reads
                // (x, y) in turn.
                var index = (y + Padding)*_maxX + (margin + Padding) - 1;
                for (var x = margin; x < w; x++)
                    if ((_cells[++index] & mask) != 0) yield return new KeyValuePair<int, int>(x, y);
            }
        }

        /// <summary>
        /// Like GetPointsByMask but matches whole cell values exactly; value 0 yields every empty
        /// visible cell.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> GetPointsByValue(int value, int margin = 0)
        {
            var w = Width - margin;
            var h = Height - margin;
            for (var y = margin; y < h; y++)
            {
                var index = (y + Padding) * _maxX + (margin + Padding) - 1;
                for (var x = margin; x < w; x++)
                    if (_cells[++index] == value) yield return new KeyValuePair<int, int>(x, y);
            }
        }

        /// <summary>
        /// Yields cells that have at least one bit of mask and no bit of excludeMask.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> GetPointsByMaskWithExclude(int mask, int excludeMask, int margin = 0)
        {
            var w = Width - margin;
            var h = Height - margin;
            for (var y = margin; y < h; y++)
            {
                var index = (y + Padding) * _maxX + (margin + Padding) - 1;
                for (var x = margin; x < w; x++)
                {
                    var value = _cells[++index];
                    if ((value & mask) != 0 && (value & excludeMask) == 0)
                        yield return new KeyValuePair<int, int>(x, y);
                }
            }
        }

        /// <summary>
        /// True when none of the w cells from (x, y) rightwards has a mask bit. Only the start cell
        /// is range-checked, an outside start gives false, and w &lt;= 0 gives true.
        /// </summary>
        public bool IsHLineFree(int x, int y, int w, int mask)
        {
            int index;
            if (!GetIndex(x, y, out index)) return false;
            
            while (w-- > 0)
                if ((_cells[index++] & mask) != 0)
                    return false;

            return true;
        }

        /// <summary>
        /// Same test for the column of h cells from (x, y) upward, walked from its top cell (x, y +
        /// h - 1) down. The range check is on that top cell, and the walk also stops if the index
        /// drops below 0.
        /// </summary>
        public bool IsVLineFree(int x, int y, int h, int mask)
        {
            int index;
            if (!GetIndex(x, y + h - 1, out index)) return false;
            
            while (h-- > 0 && index >= 0)
            {
                if ((_cells[index] & mask) != 0)
                    return false;
                index -= _maxX;
            }

            return true;
        }

        /// <summary>
        /// Returns the OR of the mask bits found along w cells from (x, y) rightwards. It returns 0
        /// as soon as any cell has none of them, when the start is outside, or when w &lt;= 0.
        /// Example: mask 3 over cells 1, 2, 3 gives 3; over 1, 0, 3 gives 0.
        /// </summary>
        public int CheckHLine(int x, int y, int w, int mask)
        {
            var sides = 0;
            int index;
            if (GetIndex(x, y, out index))
            {
                while (w-- > 0)
                {
                    var side = _cells[index++] & mask;
                    if (side == 0) return 0;
                    sides |= side;
                }
            }
            return sides;
        }

        /// <summary>
        /// Vertical form of CheckHLine over (x, y) to (x, y + h - 1), walked from the top cell
        /// down.
        /// </summary>
        public int CheckVLine(int x, int y, int h, int mask)
        {
            var sides = 0;
            int index;
            if (GetIndex(x, y + h - 1, out index))
            {
                while (h-- > 0 && index >= 0)
                {
                    var side = _cells[index] & mask;
                    if (side == 0) return 0;
                    sides |= side;
                    index -= _maxX;
                }
            }
            return sides;
        }

        /// <summary>
        /// Reports which of the four direct neighbours of (x, y) have a mask bit; the centre cell
        /// itself is not read. Only the left neighbour is range-checked, so the others rely on the
        /// padding.
        /// </summary>
        public Side GetCorner4Type(int x, int y, int mask)
        {
            int index;
            if (!GetIndex(x - 1, y, out index))
                return Side.None;
            var side = Side.None;
            // index++ moves from (x - 1, y) to (x, y), from which the cells below and above are
            // one padded row away.
            if ((_cells[index++] & mask) != 0) side = side | Side.Left;
            if ((_cells[index - _maxX] & mask) != 0) side |= Side.Down;
            if ((_cells[index + _maxX] & mask) != 0) side |= Side.Up;
            if ((_cells[++index] & mask) != 0) side |= Side.Right;
            return side;

        }

        /// <summary>
        /// Eight-neighbour form: starts at (x - 1, y - 1), reads the lower row left to right, then
        /// the right and left cells of the middle row, then the upper row, skipping the centre.
        /// Only the lower-left neighbour is range-checked.
        /// </summary>
        public Side GetCorner8Type(int x, int y, int mask)
        {
            int index;
            if (!GetIndex(x - 1, y - 1, out index))
                return Side.None;
            var side = Side.None;
            if ((_cells[index++] & mask) != 0) side |= Side.LeftDown;
            if ((_cells[index++] & mask) != 0) side |= Side.Down;
            if ((_cells[index] & mask) != 0) side |= Side.RightDown;
            index += _maxX;
            if ((_cells[index] & mask) != 0) side |= Side.Right;
            index -= 2;
            if ((_cells[index] & mask) != 0) side |= Side.Left;
            index += _maxX;
            if ((_cells[index++] & mask) != 0) side |= Side.LeftUp;
            if ((_cells[index++] & mask) != 0) side |= Side.Up;
            if ((_cells[index] & mask) != 0) side |= Side.RightUp;
            return side;
        }

        /// <summary>
        /// Flags every cell of the 5 x 5 block around (x, y), except the centre, that has a mask
        /// bit. Reading starts at the top-left corner (x - 2, y + 2) and zigzags down: top row left
        /// to right, y + 1 right to left, the middle row left to right, y - 1 right to left, y - 2
        /// left to right. Only that first corner is range-checked.
        /// </summary>
        public Side GetCorner24Type(int x, int y, int mask)
        {
            int index;
            if (!GetIndex(x - 2, y + 2, out index))
                return Side.None;
            var side = Side.None;

            if ((_cells[index++] & mask) != 0) side |= Side.LeftUp1;
            if ((_cells[index++] & mask) != 0) side |= Side.LeftUpUp1;
            if ((_cells[index++] & mask) != 0) side |= Side.Up1;
            if ((_cells[index++] & mask) != 0) side |= Side.RightUpUp1;
            if ((_cells[index] & mask) != 0) side |= Side.RightUp1;
            index -= _maxX;
            if ((_cells[index--] & mask) != 0) side |= Side.RightRightUp1;
            if ((_cells[index--] & mask) != 0) side |= Side.RightUp;
            if ((_cells[index--] & mask) != 0) side |= Side.Up;
            if ((_cells[index--] & mask) != 0) side |= Side.LeftUp;
            if ((_cells[index] & mask) != 0) side |= Side.LeftLeftUp1;
            index -= _maxX;

            if ((_cells[index++] & mask) != 0) side |= Side.Left1;
            if ((_cells[index++] & mask) != 0) side |= Side.Left;
            // The pre-increment skips the centre cell (x, y).
            if ((_cells[++index] & mask) != 0) side |= Side.Right;
            if ((_cells[++index] & mask) != 0) side |= Side.Right1;
            
            index -= _maxX;
            if ((_cells[index--] & mask) != 0) side |= Side.RightRightDown1;
            if ((_cells[index--] & mask) != 0) side |= Side.RightDown;
            if ((_cells[index--] & mask) != 0) side |= Side.Down;
            if ((_cells[index--] & mask) != 0) side |= Side.LeftDown;
            if ((_cells[index] & mask) != 0) side |= Side.LeftLeftDown1;
            index -= _maxX;

            if ((_cells[index++] & mask) != 0) side |= Side.LeftDown1;
            if ((_cells[index++] & mask) != 0) side |= Side.LeftDownDown1;
            if ((_cells[index++] & mask) != 0) side |= Side.Down1;
            if ((_cells[index++] & mask) != 0) side |= Side.RightDownDown1;
            if ((_cells[index] & mask) != 0) side |= Side.RightDown1;

            return side;
        }

        /// <summary>
        /// Nearest-first search. If any direct neighbours have a mask bit, it returns their OR.
        /// Otherwise it returns the first single diagonal found in the order RightDown, RightUp,
        /// LeftDown, LeftUp, then the first hit on the outer ring walked clockwise from (x - 2, y +
        /// 2), and None when nothing is found. The flags match those of GetCorner24Type for the
        /// same cells.
        /// </summary>
        public Side GetCorner24TypeFast(int x, int y, int mask)
        {
            var side = Side.None;
            int index;
            if (!GetIndex(x - 1, y, out index))
                return side;

            if ((_cells[index++] & mask) != 0) side |= Side.Left;
            if ((_cells[index - _maxX] & mask) != 0) side |= Side.Down;
            if ((_cells[index + _maxX] & mask) != 0) side |= Side.Up;
            if ((_cells[++index] & mask) != 0) side |= Side.Right;
            if (side != 0) return side;

            if ((_cells[index - _maxX] & mask) != 0) return Side.RightDown; 
            if ((_cells[index + _maxX] & mask) != 0) return Side.RightUp;

            // Steps from (x + 1, y) back to (x - 1, y) to test the two left diagonals.
            index -= 2;
            if ((_cells[index - _maxX] & mask) != 0) return Side.LeftDown;
            if ((_cells[index + _maxX] & mask) != 0) return Side.LeftUp;

            // A second range check, for the ring's top-left corner; side is still None at this
            // point.
            if (!GetIndex(x - 2, y + 2, out index))
                return side;

            if ((_cells[index++] & mask) != 0) return Side.LeftUp1;
            if ((_cells[index++] & mask) != 0) return Side.LeftUpUp1;
            if ((_cells[index++] & mask) != 0) return Side.Up1;
            if ((_cells[index++] & mask) != 0) return Side.RightUpUp1;
            if ((_cells[index] & mask) != 0) return Side.RightUp1;

            // Walks down the right column from (x + 2, y + 1) to (x + 2, y - 2), then left along
            // the bottom row and up the left column.
            index -= _maxX; if ((_cells[index] & mask) != 0) return Side.RightRightUp1;
            index -= _maxX; if ((_cells[index] & mask) != 0) return Side.Right1;
            index -= _maxX; if ((_cells[index] & mask) != 0) return Side.RightRightDown1;
            index -= _maxX;
            if ((_cells[index--] & mask) != 0) return Side.RightDown1;
            if ((_cells[index--] & mask) != 0) return Side.RightDownDown1;
            if ((_cells[index--] & mask) != 0) return Side.Down1;
            if ((_cells[index--] & mask) != 0) return Side.LeftDownDown1;
            if ((_cells[index] & mask) != 0) return Side.LeftDown1;

            index += _maxX; if ((_cells[index] & mask) != 0) return Side.LeftLeftDown1;
            index += _maxX; if ((_cells[index] & mask) != 0) return Side.Left1;
            index += _maxX; if ((_cells[index] & mask) != 0) return Side.LeftLeftUp1;

            return Side.None;

        }



        /// <summary>
        /// Renders the visible cells as text for debugging. It writes one line per row from the top
        /// row down, each prefixed by its two-digit y and listing each cell's low 8 bits as two hex
        /// digits, then a footer of x numbers. Bits above the low byte are not shown.
        /// </summary>
        public string Dump()
        {
            var sb = new StringBuilder();;
            var h = Height;
            var w = Width;

            while (h-- > 0)
            {
                int index;
                GetIndex(0, h, out index);
                sb.Append(h.ToString("D2")).Append(": ");
                for (var i = 0; i < w; i++)
                    sb.Append((_cells[index + i] & 0xFF).ToString("X2")).Append(" ");
                sb.AppendLine(string.Empty);
            }
            sb.Append("    ");
            for (var i = 0; i < w; i++)
                sb.Append(i.ToString("D2")).Append(" ");
            sb.AppendLine(string.Empty);
            return sb.ToString();
        }

        /// <summary>
        /// Converts grid coordinates to a flat index in the padded array and returns whether they
        /// lie in the padded area, that is -10 to Width + 9 on x and -10 to Height + 9 on y. index
        /// is set even when the result is false, so callers check the result before using it.
        /// </summary>
        public bool GetIndex(int x, int y, out int index)
        {
            x += Padding;
            y += Padding;
            index = y*_maxX + x;
            return x >= 0 && y >= 0 && x < _maxX && y < _maxY;
        }

        /// <summary>
        /// Tests the visible area only, without the padding that GetIndex accepts.
        /// </summary>
        public bool InsideGrid(int x, int y)
        {
            return x >= 0 && y >= 0 && x < Width && y < Height;
        }

        /// <summary>
        /// Clears the given bits in every cell, padding included, leaving other bits and Hash
        /// unchanged.
        /// </summary>
        protected void ClearMask(int mask)
        {
            mask = ~mask;
            for (var i = 0; i < _cells.Length; i++)
                _cells[i] &= mask;
        }
    }
}
