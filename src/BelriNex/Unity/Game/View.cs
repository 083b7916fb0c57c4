/*
 * Converts between model grid coordinates and Unity world positions. View maps model (x, y) to
 * world (x, 0, y) one to one, while ViewPve scales each cell to 4 world units and also formats
 * cell coordinates as labels.
 */
namespace BelriNex.Unity.Game
{
	using global::Common.Geometry;
	using global::Unity.GameEngine;
	using Model.Config;
	using UnityEngine;

	internal class View
	{
		public static Vector3 Model2View(float x, float y)
		{
			return new Vector3(x, 0, y);
		}

		public static Vector3 Model2View(FInt x, FInt y)
		{
			return new Vector3(x.ToFloat(), 0, y.ToFloat());
		}

		public static Vector3 Model2View(FVector v)
		{
			return new Vector3(v.X.ToFloat(), 0, v.Y.ToFloat());
		}

		public static Vector3 Model2View(Vector v)
		{
			return new Vector3(v.X, 0, v.Y);
		}

		public static Vector3 Model2View(FSize size)
		{
			return new Vector3(size.Width.ToFloat(), 0, size.Height.ToFloat());
		}

		/// <summary>
		/// Drops the height; e.g. (2.5, 0.55, 3) gives model (2.5, 3).
		/// </summary>
		public static FVector View2Model(Vector3 g)
		{
			return new FVector((FInt)g.x, (FInt)g.z);
		}

		public static Vector3 Screen2View(Vector2 p)
		{
			Vector3 point;
			// On failure the error is logged, and whatever point ScreenToPlane produced is still
			// returned.
			if (!CameraUtils.ScreenToPlane(Camera.main, p, out point))
			{
				Debug.LogError("Invalid point: " + p);
			}
			return point;
		}
	}

	internal class ViewPve
	{
		public const float Scale = 4;
		public const int MapSize = 27;

		public static Vector3 Model2View(float x, float y)
		{
			return new Vector3(x * Scale, 0, y * Scale);
		}

		public static Vector3 Model2View(FInt x, FInt y)
		{
			return Model2View(x.ToFloat(), y.ToFloat());
		}

		public static Vector3 Model2View(FVector v)
		{
			return Model2View(v.X.ToFloat(), v.Y.ToFloat());
		}

		public static Vector3 Model2View(Vector v)
		{
			return Model2View(v.X, v.Y);
		}

		public static Vector3 CellCenter2View(Vector v)
		{
			return Model2View(v.X + 0.5f, v.Y + 0.5f);
		}

		public static Vector View2Model(Vector3 g)
		{
			// Floors to the cell index; e.g. world x 9.5 gives 9.5 / 4 = 2.375, which is cell 2.
			return new Vector(Mathf.FloorToInt(g.x/Scale), Mathf.FloorToInt(g.z/Scale));
		}

		/// <summary>
		/// Non-server labels are letters: 0 is "A" and 25 is "Z", and from 26 on a leading "A" is
		/// added, so 26 is "AA" and 27 is "AB".
		/// </summary>
		public static string CoordXToString(int x, bool serverFormat)
		{
			// ReSharper disable once ConvertIfStatementToReturnStatement
			if (!serverFormat)
				return x < 26 ? string.Empty + (char)('A' + x) : "A" + (char)('A' + x - 26);
			return x.ToString();
		}

		public static string CoordYToString(int y, bool serverFormat)
		{
			// Non-server labels count rows down from MapSize, so y 0 reads "27" and y 26 reads
			// "1".
			return !serverFormat ? (MapSize - y).ToString() : (y).ToString();
		}
	}
}
