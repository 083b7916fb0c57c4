/*
 * Extension methods that stamp lists of FRects onto a BitGrid. Each rect's corners are converted
 * to ints and passed as x, y, width and height to Fill and Rect. A null list does nothing. The
 * three variants differ in where the border goes: none, one cell outside the fill, or on the
 * rect's own outer cells with the fill shrunk inside.
 */
using System.Collections.Generic;
using Common.Geometry;
using Unity.Utils;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public static class GridForRectsUtils {
        public static void FillRects(this BitGrid grid, IEnumerable<FRect> rects, int mask) {
            if (rects != null) {
                foreach (var item in rects) {
                    var x = item.X1.ToInt();
                    var y = item.Y1.ToInt();
                    // Width and height come from the converted corners. For example, X1=2 and X2=5
                    // give x=2 and width 3, which covers cells 2 to 4 with X2 exclusive.
                    var width = item.X2.ToInt() - x;
                    var height = item.Y2.ToInt() - y;
                    grid.Fill(x, y, width, height, mask);
                }
            }
        }

        public static void FillRectsWithBorder(this BitGrid grid, IEnumerable<FRect> rects, int fillMask, int borderMask) {
            if (rects != null) {
                foreach (var item in rects) {
                    var x = item.X1.ToInt();
                    var y = item.Y1.ToInt();
                    var width = item.X2.ToInt() - x;
                    var height = item.Y2.ToInt() - y;

                    grid.Fill(x, y, width, height, fillMask);
                    // The border Rect is one cell larger on every side; for x=2 and width 3 it
                    // starts at 1 with width 5.
                    grid.Rect(x - 1, y - 1, width + 2, height + 2, borderMask);
                }
            }
        }

        public static void FillRectsWithInsideBorder(this BitGrid grid, IEnumerable<FRect> rects, int fillMask, int borderMask) {
            if (rects != null) {
                foreach (var item in rects) {
                    var x = item.X1.ToInt();
                    var y = item.Y1.ToInt();
                    var width = item.X2.ToInt() - x;
                    var height = item.Y2.ToInt() - y;

                    // The fill is inset by one cell on each side, e.g. width 5 gives a fill at x+1
                    // with width 3. A rect of width 2 or less gives a fill width of 0 or less.
                    grid.Fill(x + 1, y + 1, width - 2, height - 2, fillMask);
                    grid.Rect(x, y, width, height, borderMask);
                }
            }
        }
    }
}
