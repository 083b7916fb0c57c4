/*
 * Per-type records of the placer cells a camp's units occupy. CampUnitsInfo picks the kind from
 * the type. Air records only list ids, and small land records also track a bounding box. Big land
 * records list all four cells of each 2 × 2 block and score nearby blocks for the next big unit.
 * Cornered becomes true once a land group touches the grid edge.
 */
using System.Collections.Generic;
using System;

namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
	internal abstract class CampUnitsInfoBase
	{
		public readonly List<int> CoordIds = new List<int>();

		protected CampUnitsInfoBase()
		{
		}

		public virtual bool Cornered { get; protected set; }

		public abstract void Add(int id, int x, int y);

		public virtual void AddAsSmall(int id, int x, int y)
		{
			Add(id, x, y);
		}

		public virtual void Clear()
		{
			CoordIds.Clear();
		}


		/// <summary>
		/// Dragon is air and gets an air record before IsBig is checked; FakeUnit and NoneUnit get
		/// small records.
		/// </summary>
		public static CampUnitsInfoBase CampUnitsInfo(int unit, int cols, int rows)
		{
			if (ArmyCampUtils.IsAir(unit))
				return new CampAirUnitsInfo();

			if (ArmyCampUtils.IsBig(unit))
				return new CampBigUnitsInfo {Cols = cols, Rows = rows};

			return new CampSmallUnitsInfo {Cols = cols, Rows = rows};
		}
	}


	internal abstract class CampLandUnitsInfo : CampUnitsInfoBase
	{
		public int Cols;
		public int Rows;
	}


	internal class CampSmallUnitsInfo : CampLandUnitsInfo
	{
		private int _minX = int.MaxValue;
		private int _maxX;
		private int _minY = int.MaxValue;
		private int _maxY;

		public CampSmallUnitsInfo()
		{
		}

		public override void Add(int id, int x, int y)
		{
			CoordIds.Add(id);
			_minX = Math.Min(x, _minX);
			_maxX = Math.Max(x, _maxX);
			_minY = Math.Min(y, _minY);
			_maxY = Math.Max(y, _maxY);
			Cornered |= _minX == 0 || _maxX == Cols - 1 || _minY == 0 || _maxY == Rows - 1;
		}


		/// <summary>
		/// Yields every id in the bounding box grown by one cell and clamped to the grid, occupied
		/// or not; with 8 columns and a box of x 2..3, y 1, that is 1–4, 9–12 and 17–20. An empty
		/// record yields nothing, as its minimums are still int.MaxValue.
		/// </summary>
		public IEnumerable<int> ExtendedRectEmptyIds()
		{
			var minX = Math.Max(0, _minX - 1);
			var maxX = Math.Min(Cols - 1, _maxX + 1);
			var minY = Math.Max(0, _minY - 1);
			var maxY = Math.Min(Rows - 1, _maxY + 1);
			var id0 = minY*Cols + minX;
			for (var y = minY; y <= maxY; y++)
			{
				var id = id0 + (y - minY)*Cols;
				for (var x = minX; x <= maxX; id++, x++)
					yield return id;
			}
		}

		public override void Clear()
		{
			base.Clear();
			_minX = _minY = int.MaxValue;
			_maxX = _maxY = 0;
		}
	}

	internal class CampBigUnitsInfo : CampLandUnitsInfo
	{
		public readonly List<KeyValuePair<int, int>> CoordsToCheck = new List<KeyValuePair<int, int>>();
		public CampBigUnitsInfo()
		{
		}

		/// <summary>
		/// A new candidate top-left cell scores 1000 + 10·y − x, less 20 on an edge column or else
		/// less 30 on an edge row while not Cornered; each repeat adds 100. E.g. x 3, y 2 scores
		/// 1017.
		/// </summary>
		private void IncCoord(int x, int y)
		{
			var id = y*Cols + x;
			for (var i = 0; i < CoordsToCheck.Count; i++)
			{
				var pair = CoordsToCheck[i];
				if (pair.Key == id)
				{
					CoordsToCheck[i] = new KeyValuePair<int, int>(id, CoordsToCheck[i].Value + 100);
					return;
				}
			}

			var value = 1000 + y*10 - x;
			if (!Cornered)
			{
				if (x == 0 || x == Cols - 2)
					value -= 20;
				else if (y == 0 || y == Rows - 2)
					value -= 30;
			}

			CoordsToCheck.Add(new KeyValuePair<int, int>(id, value));
		}

		public override void Add(int id, int x, int y)
		{
			CoordIds.Add(id);
			CoordIds.Add(id + 1);
			CoordIds.Add(id + Cols);
			CoordIds.Add(id + Cols + 1);
			// Candidates are the blocks two cells away in each direction, kept only where a whole
			// block still fits.
			if (x < Cols - 3)
				IncCoord(x + 2, y);
			if (y < Rows - 3)
				IncCoord(x, y + 2);
			if (x > 1)
				IncCoord(x - 2, y);
			if (y > 1)
				IncCoord(x, y - 2);

			if (!Cornered)
				if (x == 0 || x == Cols - 2 || y == 0 || y == Rows - 2)
					Cornered = true;

		}

		public override void AddAsSmall(int id, int x, int y)
		{
			CoordIds.Add(id);
		}

		/// <summary>
		/// Removes and returns the top scoring candidate, the first one on ties, or -1 when none is
		/// left.
		/// </summary>
		public int BestCoord()
		{
			var best = 0;
			var index = -1;
			var result = -1;
			for (var i = 0; i < CoordsToCheck.Count; i++)
			{
				var pair = CoordsToCheck[i];
				if (pair.Value > best)
				{
					best = CoordsToCheck[i].Value;
					result = CoordsToCheck[i].Key;
					index = i;
				}
			}

			if (index >= 0)
				CoordsToCheck.RemoveAt(index);

			return result;
			
		}

		public override void Clear()
		{
			base.Clear();
			CoordsToCheck.Clear();
			Cornered = false;
		}
	}

	internal class CampAirUnitsInfo : CampUnitsInfoBase
	{
		public CampAirUnitsInfo()
		{
		    
		}
		public override void Add(int id, int x, int y)
		{
			CoordIds.Add(id);
		}
	}
}
