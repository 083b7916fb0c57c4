/*
 * Computes which grid cells lie within a range of a rectangle, caches the result per thread, and
 * stamps those cells into int maps. Offsets are packed as (x+128)+(y+128)*256 relative to the rect
 * corner and unpacked with &0xff and >>8, so each offset must stay within -128..127. LoopInner
 * uses the unchecked path when the expanded rect fits the bound. With a distmap, a cell is written
 * only if this rect's centre is closer than any earlier writer.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Common.Geometry;

namespace BelriNex.Model.Battle.pathf
{
public static class NavigationCellShapes
{
	/// <summary>
	/// Each thread has its own cache, created on that thread's first InnerList call.
	/// </summary>
	[ThreadStatic]
	static Dictionary<int, List<int>> Inners;

	public static IEnumerable<int> Inner(Rect r, FInt range, int mapW, int mapH)
	{
		var l = InnerList (r.Size.Width, r.Size.Height, range);
		for (int i = 0; i < l.Count; i ++) 
		{
			var idx = l [i];
			var xx = (idx&0xff) - 128 + r.X1;
			var yy = (idx>>8) - 128 + r.Y1;
			if (xx >= 0 && yy >= 0 && xx < mapW && yy < mapH)
                yield return xx + yy * mapW;
        }
	}

	public static void LoopInner(Rect r, FInt range, int mapW, int mapH, int[] map, int val, int[] distmap, Rect? bound)
	{
        // The expansion by ceil(range)+2 covers every offset, so if the bound contains it, no
        // per-cell check is needed.
        var rr = r.Expand(range.Ceil() + 2);
        if (!bound.HasValue)
			bound = Rect.FromCorners (0, 0, mapW, mapH);
		var b = bound.Value;
		if (b.Contains (rr)) {
			if(distmap == null)
				LoopInnerNoBoundCheck (r, range, mapW, map, val);
			else
				LoopInnerNoBoundCheck (r, range, mapW, map, val, distmap);
		} else {
			var list = InnerList (r.Size.Width, r.Size.Height, range);
			var center = r.Center;
			for (int i = 0; i < list.Count; i++) {
				var idx = list [i];
				var x = (idx & 0xff) - 128 + r.X1;
				var y = (idx >> 8) - 128 + r.Y1;
				if (bound.Value.Contains (x, y)) {
					int mindex = x + y * mapW;
					if (distmap != null) {
						var dist = center.SDistanceTo (x, y);
						if (dist < distmap [mindex])
							distmap [mindex] = dist;
						else
							continue;
					}
					map [mindex] = val;
				}
			}
		}
	}


	static void LoopInnerNoBoundCheck(Rect r, FInt range, int mapW, int[] map, int val)
	{
		var list = InnerList (r.Size.Width, r.Size.Height, range);
		for (int i = 0; i < list.Count; i ++) {
			var idx = list[i];
			var x = (idx&0xff) - 128 + r.X1;
			var y = (idx>>8) - 128 + r.Y1;
			int mindex = x + y*mapW;
            map[mindex] = val;
		}
	}

	static void LoopInnerNoBoundCheck(Rect r, FInt range, int mapW, int[] map, int val, int[] distmap)
	{
		var list = InnerList (r.Size.Width, r.Size.Height, range);
		var center = r.Center;
		for (int i = 0; i < list.Count; i ++) {
			var idx = list[i];
			var x = (idx&0xff) - 128 + r.X1;
			var y = (idx>>8) - 128 + r.Y1;
			int mindex = x + y*mapW;
            if (distmap != null)
            {
                var dist = center.SDistanceTo(x, y);
                if (dist < distmap[mindex])
                    distmap[mindex] = dist;
                else
                    continue;
            }
            map[mindex] = val;
		}
	}

	static List<int> InnerList(int w, int h, FInt range)
	{
		int key = w;
		key = key * 397 ^ h;
		key = key * 397 ^ range.GetHashCode ();
		if (Inners == null)
			Inners = new Dictionary<int,List<int>> ();
		List<int> set;
		if (!Inners.TryGetValue (key, out set)) {
			set = IterateInner (w, h, range).ToList ();
			Inners.Add (key, set);
		}
		return set;
	}

    /// <summary>
    /// Example: w=2, h=1, range 1 gives a 4×3 scan. A cell is yielded when the squared distance
    /// from its centre to the nearest point of the centred rect is below the squared raw range.
    /// </summary>
    static IEnumerable<int> IterateInner(int w, int h, FInt range)
    {
        int rangeCeil = range.Ceil();
        int ww = w + rangeCeil * 2;
        int hh = h + rangeCeil * 2;
        var r = FRect.FromCenterAndSize(new FVector(ww, hh) / 2, new FSize(w, h));
        int rr = range.RawValue * range.RawValue;
        for (int y = 0; y < hh; y++)
            for (int x = 0; x < ww; x++)
            {
                var p = new FVector(x, y);
                p += FVector.Half;
                if (r.NearestPointTo(p).SDistanceTo256(p) < rr)
                    yield return x - rangeCeil + 128 + (y - rangeCeil + 128) * 256;
            }
    }
}
}
