using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.UserScenes
{
	/// <summary>
	/// The grid villagers find their way on: each node (x, y) holds the city object whose rect
	/// contains the point (x, y), the objects other than walls first. A node without one is abyss.
	/// Walls and single abyss nodes between two objects are passed only by jumping.
	/// </summary>
	public class CityNavigationMap : IPathFinderContext
	{
		private readonly IUserScene _scene;
		private readonly PathFinder _pathFinder = new PathFinder();
		private readonly List<ICityObject> _objects = new List<ICityObject>();
		private ICityObject[,] _nodes = new ICityObject[0, 0];
		private ICityObject _hq;
		private bool _jumpsAllowed;

		public CityNavigationMap()
		{
		}

		public CityNavigationMap(IUserScene scene)
		{
			_scene = scene;
		}

		public int Cols { get { return _nodes.GetLength(0); } }
		public int Rows { get { return _nodes.GetLength(1); } }

		public float FlightingSpeedCoef { get { return 1f; } }

		public void Init(City city)
		{
			var objects = new List<ICityObject>();
			foreach (var building in city.Buildings)
				objects.Add(building);
			Init(city.Config.Building.CitySize, objects);
		}

		public void Init(Defender defender, Config config, bool pve)
		{
			var objects = new List<ICityObject>();
			if (defender.Buildings != null)
			{
				foreach (var building in defender.Buildings)
					objects.Add(new NavigationUtils.FakeBuilding(building, config.Building));
			}
			Init(config.Building.CitySize, objects);
		}

		/// <summary>
		/// A Tesla turret hidden at the scene's start is left out, as villagers must not give it
		/// away.
		/// </summary>
		private void Init(FSize citySize, List<ICityObject> objects)
		{
			_objects.Clear();
			_hq = null;
			_nodes = new ICityObject[citySize.WidthInt, citySize.HeightInt];
			foreach (var obj in objects)
			{
				var type = NavigationUtils.SpecialType(obj);
				if (type == SpecialBuilding.TurretTesla && _scene != null && !_scene.TeslaVisibleOnStart())
					continue;
				if (type == SpecialBuilding.Hq)
					_hq = obj;
				_objects.Add(obj);
			}
			// Walls are placed last, so a node covered by an island and a wall keeps the island.
			foreach (var wall in new[] { false, true })
			{
				foreach (var obj in _objects)
				{
					if (NavigationUtils.IsWall(obj) != wall)
						continue;
					var rect = obj.Rect();
					for (int x = Mathf.Max(0, rect.X1.IntValue); x < Cols && x <= rect.X2.IntValue; x++)
					{
						for (int y = Mathf.Max(0, rect.Y1.IntValue); y < Rows && y <= rect.Y2.IntValue; y++)
						{
							if (_nodes[x, y] == null && rect.Contains(new FVector(x, y)))
								_nodes[x, y] = obj;
						}
					}
				}
			}
		}

		private bool InMap(int x, int y)
		{
			return x >= 0 && y >= 0 && x < Cols && y < Rows;
		}

		private static Vector Node(Vector3 viewPos)
		{
			return new Vector(Mathf.RoundToInt(viewPos.x), Mathf.RoundToInt(viewPos.z));
		}

		/// <summary>
		/// With ignoreWalls a wall node gives null; with clamp a node off the map gives the object
		/// at the nearest edge node, otherwise null.
		/// </summary>
		public ICityObject GetCityObj(int x, int y, bool ignoreWalls = false, bool clamp = true)
		{
			if (!InMap(x, y))
			{
				if (!clamp || Cols == 0 || Rows == 0)
					return null;
				x = Mathf.Clamp(x, 0, Cols - 1);
				y = Mathf.Clamp(y, 0, Rows - 1);
			}
			var obj = _nodes[x, y];
			return ignoreWalls && obj != null && NavigationUtils.IsWall(obj) ? null : obj;
		}

		public ICityObject GetCityObj(Vector3 viewPos)
		{
			var node = Node(viewPos);
			return GetCityObj(node.X, node.Y, false, false);
		}

		/// <summary>
		/// The island object under viewPos, walls left out.
		/// </summary>
		public ICityObject GetBuilding(Vector3 viewPos)
		{
			var node = Node(viewPos);
			return GetCityObj(node.X, node.Y, true, false);
		}

		/// <summary>
		/// With edgeIsWall a node off the map counts as wall, so a wall line ending at the map's
		/// edge still closes it.
		/// </summary>
		public bool IsWallCell(int x, int y, bool edgeIsWall)
		{
			if (!InMap(x, y))
				return edgeIsWall;
			var obj = _nodes[x, y];
			return obj != null && NavigationUtils.IsWall(obj);
		}

		public bool IsAbyss(int x, int y)
		{
			return !InMap(x, y) || _nodes[x, y] == null;
		}

		public bool IsInColliders(FVector pos)
		{
			return Collider(pos) != null;
		}

		private FRect? Collider(FVector pos)
		{
			foreach (var obj in _objects)
			{
				var collider = NavigationUtils.GetCityObjectCollider(obj);
				if (collider.Contains(pos))
					return collider;
			}
			return null;
		}

		public Vector3 GetPosOutOfColliders(Vector3 viewPos)
		{
			var pos = View.View2Model(viewPos);
			var collider = Collider(pos);
			if (collider == null)
				return viewPos;
			var result = View.Model2View(NavigationUtils.GetNearestOutOfBounds(collider.Value, pos));
			result.y = viewPos.y;
			return result;
		}

		/// <summary>
		/// Moves a node off every island to the nearest node of one, searching rings up to the
		/// map's size; a map with no island leaves it clamped to the map.
		/// </summary>
		public void CheckCityObjectCell(ref int x, ref int y)
		{
			if (Cols == 0 || Rows == 0)
				return;
			x = Mathf.Clamp(x, 0, Cols - 1);
			y = Mathf.Clamp(y, 0, Rows - 1);
			if (GetCityObj(x, y, true) != null)
				return;
			for (int r = 1; r < Mathf.Max(Cols, Rows); r++)
			{
				for (int dx = -r; dx <= r; dx++)
				{
					for (int dy = -r; dy <= r; dy++)
					{
						if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) != r || !InMap(x + dx, y + dy) || GetCityObj(x + dx, y + dy, true) == null)
							continue;
						x += dx;
						y += dy;
						return;
					}
				}
			}
		}

		/// <summary>
		/// The middle of the town hall's lower edge, one unit inside it; the map's middle when
		/// there is no town hall.
		/// </summary>
		public FVector HqEnterencePos()
		{
			if (_hq == null)
				return new FVector(Cols / 2, Rows / 2);
			var rect = _hq.Rect();
			return new FVector(rect.Center.X.IntValue, rect.Y1.IntValue + 1);
		}

		/// <summary>
		/// Islands are walkable, walls and one abyss node between two islands only when jumps are
		/// allowed.
		/// </summary>
		public bool Walkable(Vector node)
		{
			var obj = GetCityObj(node.X, node.Y, false, false);
			if (obj != null)
				return _jumpsAllowed || !NavigationUtils.IsWall(obj);
			if (!_jumpsAllowed)
				return false;
			return Bridges(node, new Vector(1, 0)) || Bridges(node, new Vector(0, 1));
		}

		private bool Bridges(Vector node, Vector axis)
		{
			var a = GetCityObj(node.X - axis.X, node.Y - axis.Y, true, false);
			var b = GetCityObj(node.X + axis.X, node.Y + axis.Y, true, false);
			return a != null && b != null && a != b;
		}

		public List<Vector> GetPath(Vector start, Vector end, bool jumpsAllowed)
		{
			if (!InMap(start.X, start.Y) || !InMap(end.X, end.Y))
				return null;
			_jumpsAllowed = jumpsAllowed;
			var path = new List<Vector>();
			return _pathFinder.Find(this, path, start, end) ? path : null;
		}

		public Vector3 GetRandomAvailablePosition()
		{
			var nodes = new List<Vector>();
			for (int x = 0; x < Cols; x++)
			{
				for (int y = 0; y < Rows; y++)
				{
					if (GetCityObj(x, y, true, false) != null && !IsInColliders(new FVector(x, y)))
						nodes.Add(new Vector(x, y));
				}
			}
			return nodes.Count == 0 ? Vector3.zero : View.Model2View(nodes[Random.Range(0, nodes.Count)]);
		}

		public Vector3 GetRandomPositionOnRect(FRect rect)
		{
			return View.Model2View(Random.Range(rect.X1.ToFloat(), rect.X2.ToFloat()), Random.Range(rect.Y1.ToFloat(), rect.Y2.ToFloat()));
		}

		/// <summary>
		/// A random node reachable from start, out of the colliders. movingInsideBuilding asks for
		/// one on start's own island; it is cleared when that island has no such node.
		/// </summary>
		public bool TryGetRandomConnectedPosition(FVector start, bool allowJump, ref bool movingInsideBuilding, out Vector3 pos)
		{
			pos = Vector3.zero;
			var from = start.Int;
			if (!InMap(from.X, from.Y))
				return false;
			_jumpsAllowed = allowJump;
			var own = GetCityObj(from.X, from.Y, true, false);
			var reachable = new List<Vector>();
			var inside = new List<Vector>();
			var visited = new bool[Cols, Rows];
			var queue = new Queue<Vector>();
			queue.Enqueue(from);
			visited[from.X, from.Y] = true;
			while (queue.Count > 0)
			{
				var node = queue.Dequeue();
				var obj = GetCityObj(node.X, node.Y, true, false);
				if (obj != null && !IsInColliders(new FVector(node)))
				{
					reachable.Add(node);
					if (obj == own)
						inside.Add(node);
				}
				foreach (var step in new[] { new Vector(1, 0), new Vector(-1, 0), new Vector(0, 1), new Vector(0, -1) })
				{
					var next = node + step;
					if (!InMap(next.X, next.Y) || visited[next.X, next.Y] || !Walkable(next))
						continue;
					visited[next.X, next.Y] = true;
					queue.Enqueue(next);
				}
			}
			if (movingInsideBuilding && inside.Count < 2)
				movingInsideBuilding = false;
			var choice = movingInsideBuilding ? inside : reachable;
			if (choice.Count == 0)
				return false;
			pos = View.Model2View(choice[Random.Range(0, choice.Count)]);
			return true;
		}
	}
}
