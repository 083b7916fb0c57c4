using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.UserScenes
{
	/// <summary>
	/// The city's objects on a grid: each node (x, y) holds the object whose rect contains the
	/// point (x, y), buildings other than walls first. Villagers walk the islands, the buildings
	/// other than walls; a node with no building is abyss. Walls and single abyss nodes between two
	/// islands are passed only by jumping.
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
			foreach (var obstacle in city.Obstacles)
				objects.Add(obstacle);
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
			// Walls and obstacles are placed last, so a node covered by an island keeps the island.
			foreach (var island in new[] { true, false })
			{
				foreach (var obj in _objects)
				{
					if (IsIsland(obj) != island)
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

		private static bool IsIsland(ICityObject obj)
		{
			return !(obj is Obstacle) && !NavigationUtils.IsWall(obj);
		}

		private ICityObject Island(int x, int y)
		{
			var obj = GetCityObj(x, y);
			return obj != null && IsIsland(obj) ? obj : null;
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
		/// The object at the node, null off the map; with buildingsOnly an obstacle gives null, and
		/// with ignoreWallsAndTraps a wall or a trap does.
		/// </summary>
		public ICityObject GetCityObj(int x, int y, bool buildingsOnly = false, bool ignoreWallsAndTraps = false)
		{
			var obj = InMap(x, y) ? _nodes[x, y] : null;
			if (obj == null || buildingsOnly && obj is Obstacle)
				return null;
			if (ignoreWallsAndTraps && (NavigationUtils.IsWall(obj) || NavigationUtils.SpecialType(obj) == SpecialBuilding.Trap))
				return null;
			return obj;
		}

		public ICityObject GetCityObj(Vector3 viewPos, bool buildingsOnly = false, bool ignoreWallsAndTraps = false)
		{
			var node = Node(viewPos);
			return GetCityObj(node.X, node.Y, buildingsOnly, ignoreWallsAndTraps);
		}

		/// <summary>
		/// The island under viewPos.
		/// </summary>
		public ICityObject GetBuilding(Vector3 viewPos)
		{
			var node = Node(viewPos);
			return Island(node.X, node.Y);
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
			var obj = GetCityObj(x, y);
			return obj == null || obj is Obstacle;
		}

		public bool IsInColliders(FVector pos)
		{
			return Collider(pos) != null;
		}

		private FRect? Collider(FVector pos)
		{
			foreach (var obj in _objects)
			{
				if (obj is Obstacle)
					continue;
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
			if (Island(x, y) != null)
				return;
			for (int r = 1; r < Mathf.Max(Cols, Rows); r++)
			{
				for (int dx = -r; dx <= r; dx++)
				{
					for (int dy = -r; dy <= r; dy++)
					{
						if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) != r || Island(x + dx, y + dy) == null)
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
			if (IsWallCell(node.X, node.Y, false))
				return _jumpsAllowed;
			if (Island(node.X, node.Y) != null)
				return true;
			if (!_jumpsAllowed)
				return false;
			return Bridges(node, new Vector(1, 0)) || Bridges(node, new Vector(0, 1));
		}

		private bool Bridges(Vector node, Vector axis)
		{
			if (!IsAbyss(node.X, node.Y))
				return false;
			var a = Island(node.X - axis.X, node.Y - axis.Y);
			var b = Island(node.X + axis.X, node.Y + axis.Y);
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
					if (Island(x, y) != null && !IsInColliders(new FVector(x, y)))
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
			var own = Island(from.X, from.Y);
			var reachable = new List<Vector>();
			var inside = new List<Vector>();
			var visited = new bool[Cols, Rows];
			var queue = new Queue<Vector>();
			queue.Enqueue(from);
			visited[from.X, from.Y] = true;
			while (queue.Count > 0)
			{
				var node = queue.Dequeue();
				var obj = Island(node.X, node.Y);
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
