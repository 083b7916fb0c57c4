/*
 * Detects overlapping rectangles on a fixed integer grid. Each rectangle's id is written into the
 * cells it covers, and any ids that meet an already occupied cell are recorded. Rectangles are
 * half open, covering x1 to x2 - 1 and y1 to y2 - 1, and are clipped to the grid. A rectangle
 * lying wholly outside the grid counts as an overlap. Clear resets both the grid and the overlap
 * set between passes.
 */
using System.Collections.Generic;

namespace Unity.Utils
{
    public class FindOverlap
    {
        readonly int _maxX;
        readonly int _maxY;

        /// <summary>
        /// A cell value of 0 means empty, so an id of 0 is never seen as occupying a cell.
        /// </summary>
        readonly int[,] _cells;
        readonly HashSet<int> _overlaps;

        public FindOverlap(int maxX, int maxY)
        {
            _maxX = maxX;
            _maxY = maxY;
            _cells = new int[_maxX, _maxY];
            _overlaps = new HashSet<int>();
        }

        public void Clear()
        {
            System.Array.Clear(_cells, 0, _cells.Length);
            _overlaps.Clear();
        }

        public bool Add(int id, int x1, int y1, int x2, int y2)
        {
            bool res = false;
            
            if (x2 <= 0 || y2 <= 0 || x1 >= _maxX || y1 >= _maxY)
                res = true;
            else
            {
                if (x1 < 0)
                    x1 = 0;
                if (x2 > _maxX)
                    x2 = _maxX;
                if (y1 < 0)
                    y1 = 0;
                if (y2 > _maxY)
                    y2 = _maxY;
                
                // Occupied cells keep their first id. On a 10 by 10 grid, Add(1, 0, 0, 5, 5)
                // returns false. A following Add(2, 3, 3, 8, 8) returns true, records ids 1 and 2,
                // and fills only the cells that id 1 does not own.
                for (int i = x1; i < x2; ++i)
                {
                    for (int j = y1; j < y2; ++j)
                    {
                        var value = _cells[i,j];
                        if (value != 0)
                        {
                            res = true;
                            _overlaps.Add(value);
                        }
                        else
                        {
                            _cells[i,j] = id;
                        }
                    }
                }
            }
            
            if (res)
            {
                _overlaps.Add(id);
            }
            
            return res;
        }

        public bool IsOverlap(int id)
        {
            return _overlaps.Contains(id);
        }

        /// <summary>
        /// Returns the id in the first occupied cell found, 0 when the area is free, or
        /// int.MaxValue when the area lies entirely outside the grid.
        /// </summary>
        public int IsBusy(int x1, int y1, int x2, int y2)
        {
            if (x2 <= 0 || y2 <= 0 || x1 >= _maxX || y1 >= _maxY)
                return int.MaxValue;

            if (x1 < 0)
                x1 = 0;
            if (x2 > _maxX)
                x2 = _maxX;
            if (y1 < 0)
                y1 = 0;
            if (y2 > _maxY)
                y2 = _maxY;

            for (int x = x1; x < x2; x++)
            {
                for (int y = y1; y < y2; y++)
                {
                    var value = _cells[x, y];
                    if (value != 0)
                        return value;
                }
            }
            return 0;
        }

        public IEnumerable<int> AllOverlaps()
        {
            return _overlaps;
        }
    }
}
