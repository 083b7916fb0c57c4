/*
 * Plans and steps a villager's walk through the city. It turns grid routes from the navigation map
 * into lists of world-space points, adding detours around each object's collider and arc points to
 * hop over walls and abysses. CalcNextFinalPosition, CalcNextLocalFinalPosition and
 * CheckPrecalcedPath build _path and _objsOnPath. OnResetPath then rewinds both cursors and takes
 * the first step, and CalcNextPosition advances one point per call, writing distance, rotation,
 * jump and rebuild flags onto the shared HumanComponent. PrecalcFlightPath caches a route to the
 * HQ entrance that CheckPrecalcedPath later joins to the villager's current position.
 */
namespace BelriNex.Unity.Game.UserScenes
{
	using System;
	using System.Collections.Generic;
	using Animations;
	using global::Common.Geometry;
	using Model.Config;
	using Model.User;
	using UnityEngine;
	using Random = UnityEngine.Random;

	public class VillagerNavigator
	{
		private readonly HumanComponent _human;
		/// <summary>
		/// World-space waypoints with _pathPointId as the point being walked to; the first point is
		/// normally the start position, so the first step OnResetPath takes targets index 1.
		/// </summary>
		private List<Vector3> _path;
		private int _pathPointId;
		/// <summary>
		/// Route to the HQ entrance computed ahead by PrecalcFlightPath, together with the objects
		/// it crosses; the route is kept until Reset or the next recomputation.
		/// </summary>
		private List<Vector3> _precalcedPath;
		private readonly List<ICityObject> _precalcedObjsOnPath = new List<ICityObject>();
		/// <summary>
		/// Objects the current path crosses, in order, with _currentObjId marking the one the
		/// villager is on. After CheckPrecalcedPath this refers to the same list as
		/// _precalcedObjsOnPath, so clearing or refilling either one changes both.
		/// </summary>
		private List<ICityObject> _objsOnPath = new List<ICityObject>();
		private int _currentObjId;

		public VillagerNavigator(HumanComponent human)
		{
			_human = human;
		}

		private CityNavigationMap NavigationMap { get { return _human.NavigationMap; } }
		private Ui.Home.HomeScene HomeScene { get { return _human.HomeScene; } }
		/// <summary>
		/// -1 when nothing is selected or the selection is not a Building; otherwise it is compared
		/// against Building.Index.
		/// </summary>
		private int SelectedBuildingId { get { return HomeScene != null && HomeScene.SelectedCityObject is Building ? ((Building)HomeScene.SelectedCityObject).Index : -1; } }
		private FVector? SelectedObjectPos {get { return HomeScene != null ? HomeScene.SelectedObjectPosition : default(FVector?);}}

		/// <summary>
		/// Throws when there is no path or the cursor is past its end; NextBuildingTarget checks
		/// both cases before using it.
		/// </summary>
		public Vector3 CurrentPathPoint { get { return _path[_pathPointId]; } }
		/// <summary>
		/// Both return null instead of throwing when the object cursor runs past the list, for
		/// example with the empty list left by a two-cell route.
		/// </summary>
		public ICityObject CurrentCityObject { get { return _objsOnPath.Count <= _currentObjId ? null : _objsOnPath[_currentObjId]; } }
		public ICityObject NextCityObject { get { return _objsOnPath.Count <= _currentObjId + 1? null : _objsOnPath[_currentObjId + 1]; } }

		public ICityObject NextBuildingTarget { get { return _path == null || _pathPointId >= _path.Count ? null : NavigationMap.GetBuilding(CurrentPathPoint); } }

		/// <summary>
		/// Moves _pathPointId forward by one and derives the villager's motion toward the new
		/// point; at or past the last point it only asks for a rebuild.
		/// </summary>
		public void CalcNextPosition()
		{
			if (_path == null || _pathPointId >= _path.Count - 1)
			{
				_human.NeedToRebuildPath = true;                
			}
			else
			{
				var nextPos = _path[++_pathPointId];

				// Distance is measured from the root plus the villager's local offset, while the
				// facing direction below uses the root alone, with height dropped so the turn
				// stays horizontal.
				_human.DistanceLeft = Vector3.Distance(_human.RootTransform.position + _human.VillagerTransform.localPosition, nextPos);
				if (_human.DistanceLeft > 0.0f)
				{
					var direction = nextPos - _human.RootTransform.position;
					direction.y = 0.0f;

					// Quaternion.LookRotation cannot take a zero vector, so a target directly
					// above or below the root keeps the current rotation and state.
					if (direction != Vector3.zero)
					{
						_human.RotationToNextPos = Quaternion.LookRotation(direction);
						_human.RotationLeft = Quaternion.Angle(_human.VillagerTransform.rotation, _human.RotationToNextPos);

						_human.State = _human.RotateState;
					}
				}

				// The object under the midpoint of the step decides which island the step is on,
				// falling back to the target point; e.g. root (0,0,0) and next (2,0,0) probe
				// (1,0,0) first.
				var obj = NavigationMap.GetCityObj((nextPos + _human.RootTransform.position) / 2f) ?? NavigationMap.GetCityObj(nextPos);
				if (obj == null)
				{
					if (!_human.PlacingOnSelectedBuilding)
					{
						// Leaving all objects stops the villager and requests a new path, unless
						// it is in placing-on-selected-building mode.
						_human.DistanceLeft = 0.0f;
						_human.NeedToRebuildPath = true;
					}
				}
				else if (_human.PlacingOnSelectedBuilding && obj != HomeScene.SelectedCityObject)
				{
					// In placing mode, any step onto an object other than the selected one also
					// stops and rebuilds.
					_human.DistanceLeft = 0.0f;
					_human.NeedToRebuildPath = true;
				}
				else if (obj == NextCityObject)
				{
					// Reaching the next planned object moves the object cursor forward and ends
					// placing mode.
					_currentObjId++;
					_human.PlacingOnSelectedBuilding = false;
				}

				// Jump arc points sit at 0.55 or higher, while detour corners from HeightedViewPos
				// sit at exactly 0.1, so this strict test flags only arcs and the descent from
				// them.
				_human.JumpingOverWall = nextPos.y > 0.1f || _human.VillagerTransform.position.y > 0.1f;
			}
		}

		/// <summary>
		/// Builds a new path from the villager's current cell. With flighting it heads for the HQ
		/// entrance, reusing the cached route when possible; otherwise it wanders to a random
		/// connected position.
		/// </summary>
		public void CalcNextFinalPosition(bool flighting = false)
		{
			var gpsX = Mathf.RoundToInt(_human.RootTransform.position.x);
			var gpsY = Mathf.RoundToInt(_human.RootTransform.position.z);
			// CheckCityObjectCell may adjust the rounded cell through ref, so the start is built
			// from the adjusted values.
			NavigationMap.CheckCityObjectCell(ref gpsX, ref gpsY);
			var start = new FVector(gpsX, gpsY);

			if (flighting)
			{
				if (CheckPrecalcedPath()) return;

				FVector end = NavigationMap.HqEnterencePos();
				// The grid route ends one cell before the entrance (y minus 1), and the entrance
				// itself is appended afterwards as the final step.
				_path = GetGlobalPath(start, end - new FVector(0, 1), true, _objsOnPath);
				if (_path == null)
				{
					// With no route to the entrance the villager is disabled instead of being
					// given a path.
					_human.Disabled = true;
				}
				else
				{
					_path.Add(View.Model2View(end));
					OnResetPath(false);
				}
			}
			else
			{
				// Wandering allows jumps 20% of the time and prefers staying inside the current
				// building 80% of the time; TryGetRandomConnectedPosition may overwrite the latter
				// through ref.
				var allowJump = Random.value < 0.2f;
				var movingInsideBuilding = Random.value < 0.8f;
				Vector3 pos;
				if (NavigationMap.TryGetRandomConnectedPosition(start, allowJump, ref movingInsideBuilding, out pos))
				{
					_path = GetGlobalPath(start, View.View2Model(pos), allowJump, _objsOnPath);
				}
				else
				{
					// Without a target, _path keeps its previous value or stays null, and
					// OnResetPath still runs on it; NeedToReset signals the owner.
					_human.NeedToReset = true;
				}
				OnResetPath(movingInsideBuilding);
			}
		}

		/// <summary>
		/// Reuses the cached HQ route by finding the villager's current object in the cached object
		/// list. It walks from the current position around that object to where the cached points
		/// leave it, then appends the remaining cached points and the entrance. Returns false when
		/// there is no cache or the current object is not on it.
		/// </summary>
		private bool CheckPrecalcedPath()
		{
			if (_precalcedPath != null && _precalcedPath.Count > 0)
			{
				var cityObj = CurrentCityObject;
				bool foundPieceOfPath = false;
				for (int i = 0; i < _precalcedObjsOnPath.Count; i++)
				{
					if (cityObj == _precalcedObjsOnPath[i])
					{
						// Removes cached objects from the front but keeps the one just before the
						// match; e.g. a match at i = 3 removes indices 0 and 1.
						if (i > 0) _precalcedObjsOnPath.RemoveRange(0, i - 1);
						foundPieceOfPath = true;
						break;
					}
				}

				if (foundPieceOfPath)
				{
					if (_path == null) _path = new List<Vector3>();
					else _path.Clear();

					int startIndex = 0;
					bool onCityObj = false;
					// Finds the first cached point after the run of points on the current object:
					// onCityObj turns true at the first point on it, and the loop breaks at the
					// next point off it. If no point lies on the object, startIndex ends at Count.
					for (; startIndex < _precalcedPath.Count; startIndex++)
					{
						if (onCityObj != (NavigationMap.GetBuilding(_precalcedPath[startIndex]) == cityObj))
						{
							if (onCityObj) break;
							onCityObj = true;
						}
					}

					var point = View.Model2View(NavigationMap.HqEnterencePos());
					// When the cached points run out, the detour aims straight at the entrance.
					var searchedPos = _precalcedPath.Count > startIndex ? _precalcedPath[startIndex] : point;
					AddIslandPath(cityObj, FVector.Zero, _human.RootTransform.position, searchedPos, _path, _human.Radius, true);

					for (int i = startIndex; i < _precalcedPath.Count; i++)
					{
						_path.Add(_precalcedPath[i]);
					}

					_path.Add(point);
					_objsOnPath = _precalcedObjsOnPath;
					OnResetPath(false);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Caches a route from the current cell to the cell before the HQ entrance, unless the
		/// cached route already passes through the villager's current object. The entrance point is
		/// appended only when CheckPrecalcedPath uses the cache.
		/// </summary>
		public void PrecalcFlightPath()
		{
			if (_precalcedPath != null && _precalcedPath.Count > 0)
			{
				var cityObj = CurrentCityObject;
				for (int i = 0; i < _precalcedObjsOnPath.Count; i++)
				{
					if (_precalcedObjsOnPath[i] == cityObj) return;
				}
			}
			var gpsX = Mathf.RoundToInt(_human.RootTransform.position.x);
			var gpsY = Mathf.RoundToInt(_human.RootTransform.position.z);
			NavigationMap.CheckCityObjectCell(ref gpsX, ref gpsY);
			var start = new FVector(gpsX, gpsY);
			FVector end = NavigationMap.HqEnterencePos();
			_precalcedPath = GetGlobalPath(start, end - new FVector(0, 1), true, _precalcedObjsOnPath);
		}

		/// <summary>
		/// Keeps the villager on the selected object by walking around its collider to a random
		/// point on it; with nothing selected it falls back to an ordinary wander.
		/// </summary>
		public void CalcNextLocalFinalPosition()
		{
			if (HomeScene == null || HomeScene.SelectedCityObject == null)
			{
				CalcNextFinalPosition();
				return;
			}
			_human.PathOnSelectedIsland = true;
			if (_path == null)
			{
				_path = new List<Vector3>();
			}
			else
			{
				_path.Clear();
			}

			var end = RandomPosOnSelectedIsland();

			// When there is no selected position, no points are added and the path stays empty.
			if (SelectedObjectPos != null)
			{
				// SelectedObjectPosition can differ from the object's Position, and the difference
				// shifts the collider to match.
				var offset = SelectedObjectPos.Value - HomeScene.SelectedCityObject.Position;
				AddIslandPath(HomeScene.SelectedCityObject, offset,  _human.RootTransform.position, end, _path, _human.Radius);
			}

			// The object list holds only the selected object, so CurrentCityObject is that object
			// and OnResetPath can enter placing mode.
			_objsOnPath.Clear();
			_objsOnPath.Add(HomeScene.SelectedCityObject);
			OnResetPath(false);
		}

		/// <summary>
		/// Moves every waypoint by the same offset and leaves both cursors unchanged.
		/// </summary>
		public void ShiftPath(Vector3 offset)
		{
			if (_path == null) return;
			for (int i = 0; i < _path.Count; i++)
			{
				_path[i] = _path[i] + offset;
			}
		}

		/// <summary>
		/// Requests a rebuild only when the newly selected building lies ahead on the path; the
		/// object currently under the villager is not checked.
		/// </summary>
		public void OnSelectBuilding(Building building)
		{
			for (int i = _currentObjId + 1; i < _objsOnPath.Count; i++)
			{
				if (_objsOnPath[i] == building)
				{
					_human.NeedToRebuildPath = true;
					return;
				}
			}
		}

		/// <summary>
		/// Drops the cached HQ route so the next PrecalcFlightPath recomputes it.
		/// </summary>
		public void Reset()
		{
			_precalcedPath = null;
			_precalcedObjsOnPath.Clear();
		}

		/// <summary>
		/// Flags a rebuild whenever the path is missing or its cursor has passed the end.
		/// </summary>
		public void Update()
		{
			DrawPath(_path);
			if (_path == null || _pathPointId >= _path.Count) _human.NeedToRebuildPath = true;
		}

		/// <summary>
		/// Reports whether a one-cell step crosses a wall and returns the wall's object through
		/// wallObj. Only four-neighbour steps are tested: a delta of (1,1), (0,0) or (2,0) returns
		/// false and leaves wallObj as it was.
		/// </summary>
		private bool CrossWall(Vector start, Vector end, ref ICityObject wallObj)
		{
			var delta = end - start;
			var deltaX = delta.X;
			var deltaY = delta.Y;
			if (deltaX < -1 || deltaX > 1 || deltaY < -1 || deltaY > 1 || deltaX == 0 && deltaY == 0 || deltaX != 0 && deltaY != 0)
				return false;

			if (deltaY == 1 && NavigationMap.IsWallCell(start.X, start.Y, false) && NavigationMap.IsWallCell(start.X - 1, start.Y, true))
			{
				wallObj = NavigationMap.GetCityObj(start.X, start.Y, false);
				return true;
			}
			if (deltaX == 1 && NavigationMap.IsWallCell(start.X, start.Y, false) && NavigationMap.IsWallCell(start.X, start.Y - 1, true))
			{
				wallObj = NavigationMap.GetCityObj(start.X, start.Y, false);
				return true;
			}
			if (deltaY == -1 && NavigationMap.IsWallCell(start.X, start.Y - 1, false) && NavigationMap.IsWallCell(start.X - 1, start.Y - 1, true))
			{
				wallObj = NavigationMap.GetCityObj(start.X - 1, start.Y - 1, false);
				return true;
			}
			if (deltaX == -1 && NavigationMap.IsWallCell(start.X - 1, start.Y, false) && NavigationMap.IsWallCell(start.X - 1, start.Y - 1, true))
			{
				wallObj = NavigationMap.GetCityObj(start.X - 1, start.Y - 1, false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// An abyss at the middle cell counts as crossed only when the objects before and after it
		/// differ. needInc is true when the middle cell still belongs to the first object, which
		/// tells the caller to jump from it and skip one cell.
		/// </summary>
		private bool CrossAbyss(Vector v2, ICityObject v1Obj, ICityObject v2Obj, ICityObject v3Obj, out bool needInc)
		{
			if (NavigationMap.IsAbyss(v2.X, v2.Y) && v1Obj != v3Obj)
			{
				needInc = v1Obj == v2Obj;
				return true;
			}
			needInc = false;
			return false;
		}

		/// <summary>
		/// Drops the first cell when the second lies outside colliders and on the same object, and
		/// drops the last cell under the same test on the second-to-last. Paths of two cells or
		/// fewer are left unchanged.
		/// </summary>
		private void CheckBorderPathPoints(IList<Vector> path)
		{
			if(path == null || path.Count <= 2) return;

			var v1 = path[0];
			var v2 = path[1];
			if (!NavigationMap.IsInColliders(new FVector(v2)) && NavigationMap.GetCityObj(v1.X, v1.Y) == NavigationMap.GetCityObj(v2.X, v2.Y))
			{
				path.RemoveAt(0);
			}

			v1 = path[path.Count - 2];
			v2 = path[path.Count - 1];
			if (!NavigationMap.IsInColliders(new FVector(v1)) && NavigationMap.GetCityObj(v1.X, v1.Y) == NavigationMap.GetCityObj(v2.X, v2.Y))
			{
				path.RemoveAt(path.Count - 1);
			}
		}

		/// <summary>
		/// Converts a grid route into world waypoints and fills cityObjs with the objects crossed,
		/// in order. It walks consecutive cell pairs, keeping currPos as the start of the current
		/// local segment. A change of object adds a detour around the old object, a wall or abyss
		/// adds a jump arc, and the end adds a walk to the exact end point. Returns null when no
		/// grid route exists or the first cell has no object.
		/// </summary>
		private List<Vector3> GetGlobalPath(FVector start, FVector end, bool jumpsAllowed, ICollection<ICityObject> cityObjs)
		{
			cityObjs.Clear();
			var gpsStart = new Vector(Mathf.RoundToInt(start.X.ToFloat()), Mathf.RoundToInt(start.Y.ToFloat()));
			var gpsEnd = new Vector(Mathf.RoundToInt(end.X.ToFloat()), Mathf.RoundToInt(end.Y.ToFloat()));

			var graphPath = NavigationMap.GetPath(gpsStart, gpsEnd, jumpsAllowed);

			if (graphPath == null) return null;

			// Two cells or fewer become a straight two-point line from the current position, and
			// cityObjs stays empty.
			if (graphPath.Count <= 2)
			{
				return new List<Vector3>
								{
										_human.RootTransform.position,
										View.Model2View(end)
								};
			}

			CheckBorderPathPoints(graphPath);

			var path = new List<Vector3>(graphPath.Count * 2);

			int i = 0;
			int beginLocalPath = i;

			var v2 = graphPath[i];

			var city = NavigationMap.GetCityObj(v2.X, v2.Y);

			var currPos = _human.RootTransform.position;

			path.Add(_human.RootTransform.position);

			if (city == null)
			{
				return null;
			}

			cityObjs.Add(city);

			var onSelectedBuilding = city is Building && SelectedBuildingId == ((Building)city).Index;

			while (i < graphPath.Count - 1)
			{
				var v1 = graphPath[i];
				var v3 = graphPath[i + 1];

				var city2 = NavigationMap.GetCityObj(v3.X, v3.Y);
				// A cell with no object ends the loop early, and the code after the loop still
				// walks from there to the end point.
				if (city2 == null) break;

				// CrossWall may replace city2 with the wall's own object.
				if (CrossWall(v1, v3, ref city2))
				{
					if (!jumpsAllowed)
					{
						break;
					}
					var viewModelStart = View.Model2View(v3);
					var atEntryPoint = false;
					// On the first step of a local segment, when currPos lies within about 0.32
					// units of the wall cell (squared distance 0.1), the jump starts straight from
					// currPos. Otherwise the villager first walks around its object to v1.
					if (i == beginLocalPath) // world path entry point
					{
						var dir = viewModelStart - currPos;
						atEntryPoint = dir.sqrMagnitude <= 0.1f;
					}

					if (atEntryPoint)
					{
						AddIslandPath(city2, FVector.Zero, currPos, viewModelStart, path, _human.Radius, true);
						cityObjs.Add(city2);
					}
					else
					{
						var pos = View.Model2View(v1);
						AddIslandPath(city, FVector.Zero, currPos, pos, path, _human.Radius);
						AddIslandPath(city2, FVector.Zero, pos, viewModelStart, path, _human.Radius, true);
						cityObjs.Add(city);
						cityObjs.Add(city2);
					}

					currPos = viewModelStart;
					beginLocalPath = ++i;

					city = city2;
					continue;
				}
				
				{
					bool needInc;
					// Abyss tests need a cell beyond v3, so the last pair of cells skips them.
					if (i < graphPath.Count - 2)
					{
						var v4 = graphPath[i + 2];
						var city3 = NavigationMap.GetCityObj(v4.X, v4.Y);

						if (CrossAbyss(v3, city, city2, city3, out needInc))
						{
							if (!jumpsAllowed) break;

							// With needInc the jump runs from the abyss cell to the cell after it,
							// so the pair shifts forward one cell; a middle object that differs
							// from both sides is still recorded.
							if (needInc)
							{
								v1 = v3;
								v3 = v4;
								if (city2 != city && city2 != city3)
								{
									cityObjs.Add(city2);
								}
								city2 = city3;
								i++;
							}

							AddIslandPath(city, FVector.Zero, currPos, View.Model2View(v1), path, _human.Radius);
							var collider = NavigationUtils.GetCityObjectCollider(city2);
							var rect = collider.Expand(_human.Radius);
							// The landing point is the nearest spot outside the target's collider
							// grown by the villager's radius.
							var endPos = NavigationUtils.GetNearestOutOfBounds(rect, new FVector(v3));
							JumpPath(new FVector(v1), endPos, path, _human.Radius.ToFloat());
							path.Add(View.Model2View(endPos));

							currPos = View.Model2View(v3);
							cityObjs.Add(city2);
							city = city2;
							beginLocalPath = i++;
							continue;
						}
					}

					if (city != city2)
					{
						// A route that starts on the selected building, or would enter it, is cut
						// at this object boundary.
						if (onSelectedBuilding || city2 is Building && SelectedBuildingId == ((Building)city2).Index) break;

						var p = View.Model2View(v1);
						var atEntryPoint = false;
						if (i == beginLocalPath) // world path entry point
						{
							var dir = p - currPos;
							atEntryPoint = dir.sqrMagnitude <= 0.1f;
						}

						if (!atEntryPoint) AddIslandPath(city, FVector.Zero, currPos, p, path, _human.Radius);

						// If the boundary cell v1 already lies inside the new object, the new
						// segment starts at v1; otherwise it starts at v3.
						if (NavigationUtils.CityObjContainsPos(city2, v1))
						{
							beginLocalPath = i;
							currPos = p;
						}
						else
						{
							beginLocalPath = i + 1;
							currPos = View.Model2View(v3);
						}

						cityObjs.Add(city2);
						city = city2;
					}
				}
				i++;
			}

			// The object at the exact end cell, if there is one, replaces the last object reached
			// for the final detour.
			city = NavigationMap.GetCityObj(gpsEnd.X, gpsEnd.Y, true, false) ?? city;

			var endP = View.Model2View(graphPath[graphPath.Count - 1]);
			var endAtEntryPoint = false;
			if (i == beginLocalPath) // world path entry point
			{
				var dir = endP - currPos;
				endAtEntryPoint = dir.sqrMagnitude <= 0.1f;
			}

			if (!endAtEntryPoint) AddIslandPath(city, FVector.Zero, currPos, endP, path, _human.Radius);

			var endView = View.Model2View(end);
			// An end point inside a collider is reached by first going to a point outside the
			// colliders and then stepping straight to the end.
			if (NavigationMap.IsInColliders(end))
			{
				AddIslandPath(city, FVector.Zero, path[path.Count - 1], NavigationMap.GetPosOutOfColliders(endView), path, _human.Radius, true);
				path.Add(endView);
			}
			else
				AddIslandPath(city, FVector.Zero, path[path.Count - 1], endView, path, _human.Radius, true);
			return path;
		}

		/// <summary>
		/// Picks a random point on the selected object's rectangle, shifted by the offset between
		/// its selected position and its Position; buildings get their far edges extended by one.
		/// Falls back to the current position.
		/// </summary>
		private Vector3 RandomPosOnSelectedIsland()
		{
			if (HomeScene != null && HomeScene.SelectedCityObject != null && SelectedObjectPos != null)
			{
				var offset = SelectedObjectPos.Value - HomeScene.SelectedCityObject.Position;
				var rect = HomeScene.SelectedCityObject.Rect().Add(offset);
				if (HomeScene.SelectedCityObject is Building)
				{
					rect.X2 += 1;
					rect.Y2 += 1;
				}
				return NavigationMap.GetRandomPositionOnRect(rect);
			}
			return _human.RootTransform.position;
		}

		/// <summary>
		/// Rewinds both cursors, sets placing mode from the first object, takes the first step and
		/// draws a fresh wait delay. The last two assignments override whatever CalcNextPosition
		/// set for NeedToRebuildPath and State.
		/// </summary>
		private void OnResetPath(bool movingInsideBuilding)
		{
			_pathPointId = 0;
			_currentObjId = 0;
			var building = CurrentCityObject as Building;
			if (building != null && HomeScene != null && HomeScene.SelectedObjectPosition != null && building.Index == SelectedBuildingId)
			{
				_human.PlacingOnSelectedBuilding = true;
				_human.PreviousBuildingPos = (FVector)HomeScene.SelectedObjectPosition;
			}
			else
			{
				_human.PlacingOnSelectedBuilding = false;
				_human.State = _human.IdleState;
			}
			CalcNextPosition();
			_human.MovingInsideBuilding = movingInsideBuilding;
			var range = movingInsideBuilding ? PeopleAnimation.DelayInBuildingRange : PeopleAnimation.DelayRange;
			_human.NextPosDelay = Random.Range(range.x, range.y);
			_human.NeedToRebuildPath = false;
			_human.State = _human.RotateState;
		}

		/// <summary>
		/// Corner points sit this far outside the collider so that segments to them do not count as
		/// crossing its interior.
		/// </summary>
		private static readonly FInt Error = 0.01f;

		private static Vector3 HeightedViewPos(FVector modelPos, float height = 0.1f)
		{
			var viewPos = View.Model2View(modelPos);
			viewPos.y = height;
			return viewPos;
		}

		/// <summary>
		/// Appends one or two corner points that route a blocked segment around rect. Start and end
		/// are first pushed out of rect. It then tries a single corner visible from both; failing
		/// that, it tries a start-visible corner followed by an adjacent end-visible corner.
		/// Returns false without adding anything when neither works.
		/// </summary>
		private static bool GetEnvelopingPath(ref FVector start, ref FVector end, FRect rect, List<Vector3> points)
		{
			if (rect.Contains(start))
			{
				var n = NavigationUtils.GetNearestOutOfBounds(rect, start);
				start = n;
			}

			if (rect.Contains(end))
			{
				var n = NavigationUtils.GetNearestOutOfBounds(rect, end);
				end = n;
			}

			FInt left = rect.X1 - Error, right = rect.X2 + Error, down = rect.Y1 - Error, up = rect.Y2 + Error;

			var lu = new FVector(left, down);
			// Each segment is tested in both directions, and a corner counts as visible only when
			// neither direction intersects the interior.
			bool intersectLeftUpStart = rect.InteriorIntersects(start, lu) || rect.InteriorIntersects(lu, start);
			bool intersectLeftUpEnd = rect.InteriorIntersects(lu, end) || rect.InteriorIntersects(end, lu);
			if (!intersectLeftUpStart && !intersectLeftUpEnd)
			{
				points.Add(HeightedViewPos(lu));
				return true;
			}

			var ld = new FVector(left, up);
			bool intersectLeftDownStart = rect.InteriorIntersects(start, ld) || rect.InteriorIntersects(ld, start);
			bool intersectLeftDownEnd = rect.InteriorIntersects(ld, end) || rect.InteriorIntersects(end, ld);
			if (!intersectLeftDownStart && !intersectLeftDownEnd)
			{
				points.Add(HeightedViewPos(ld));
				return true;
			}

			var ru = new FVector(right, down);
			bool intersectRightUpStart = rect.InteriorIntersects(start, ru) || rect.InteriorIntersects(ru, start);
			bool intersectRightUpEnd = rect.InteriorIntersects(ru, end) || rect.InteriorIntersects(end, ru);
			if (!intersectRightUpStart && !intersectRightUpEnd)
			{
				points.Add(HeightedViewPos(ru));
				return true;
			}

			var rd = new FVector(right, up);
			bool intersectRightDownStart = rect.InteriorIntersects(start, rd) || rect.InteriorIntersects(rd, start);
			bool intersectRightDownEnd = rect.InteriorIntersects(rd, end) || rect.InteriorIntersects(end, rd);
			if (!intersectRightDownStart && !intersectRightDownEnd)
			{
				points.Add(HeightedViewPos(rd));
				return true;
			}

			if (!intersectLeftUpStart)
			{
				if (!intersectRightUpEnd)
				{
					points.Add(HeightedViewPos(lu));
					points.Add(HeightedViewPos(ru));
					return true;
				}

				if (!intersectLeftDownEnd)
				{
					points.Add(HeightedViewPos(lu));
					points.Add(HeightedViewPos(ld));
					return true;
				}
			}
			if (!intersectLeftDownStart)
			{
				if (!intersectLeftUpEnd)
				{
					points.Add(HeightedViewPos(ld));
					points.Add(HeightedViewPos(lu));
					return true;
				}

				if (!intersectRightDownEnd)
				{
					points.Add(HeightedViewPos(ld));
					points.Add(HeightedViewPos(rd));
					return true;
				}
			}
			if (!intersectRightUpStart)
			{
				if (!intersectLeftUpEnd)
				{
					points.Add(HeightedViewPos(ru));
					points.Add(HeightedViewPos(lu));
					return true;
				}

				if (!intersectRightDownEnd)
				{
					points.Add(HeightedViewPos(ru));
					points.Add(HeightedViewPos(rd));
					return true;
				}
			}

			if (!intersectRightDownStart)
			{
				if (!intersectLeftDownEnd)
				{
					points.Add(HeightedViewPos(rd));
					points.Add(HeightedViewPos(ld));
					return true;
				}

				if (!intersectRightUpEnd)
				{
					points.Add(HeightedViewPos(rd));
					points.Add(HeightedViewPos(ru));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Projects both ends onto the collider, adds the start, then adds the arc between the
		/// projected points; the caller appends the end point.
		/// </summary>
		private static void JumpPath(Vector3 start, Vector3 end, FRect collider, ICollection<Vector3> result, float extraHeight)
		{
			var startModel = View.View2Model(start);
			var endModel = View.View2Model(end);
			var startNearestModelPos = collider.NearestPointTo(startModel);
			var endNearestModelPos = collider.NearestPointTo(endModel);
			result.Add(start);
			JumpPath(startNearestModelPos, endNearestModelPos, result, extraHeight);
		}

		/// <summary>
		/// Adds three arc points at the quarter, middle and three-quarter marks, without the ends
		/// themselves. E.g. (0,0) to (4,0) with extraHeight 0.5 gives x 1, 2 and 3 at heights 1.05,
		/// 1.3125 and 1.05.
		/// </summary>
		private static void JumpPath(FVector start, FVector end, ICollection<Vector3> result, float extraHeight)
		{
			var m2 = (start + end) / 2;

			start = (start + m2) / 2;
			end = (m2 + end) / 2;

			const float defaultHeight = 0.55f;
			var height = defaultHeight + extraHeight;
			result.Add(HeightedViewPos(start, height));
			result.Add(HeightedViewPos(m2, height * 1.25f));
			result.Add(HeightedViewPos(end, height));
		}

		/// <summary>
		/// Appends a walk from start to end around cityObj's collider and always finishes with end.
		/// A wall with canJump gets a jump arc instead, and objOffset is not applied in that case.
		/// Otherwise the collider is shifted and grown by radius, both ends are pushed outside it,
		/// and corner points are inserted when the straight segment passes through it.
		/// </summary>
		private static void AddIslandPath(ICityObject cityObj, FVector objOffset, Vector3 start, Vector3 end, List<Vector3> result, FInt radius, bool canJump = false)
		{
			var collider = NavigationUtils.GetCityObjectCollider(cityObj);
			var building = cityObj as Building;
			var isWall = building != null && building.Description.SpecialType == SpecialBuilding.Wall || cityObj is NavigationUtils.FakeBuilding && ((NavigationUtils.FakeBuilding)cityObj).IsWall;
			if (canJump && isWall)
			{
				JumpPath(start, end, collider, result, radius.ToFloat());
			}
			else
			{
				var startModel = View.View2Model(start);
				var endModel = View.View2Model(end);

				collider = collider.Add(objOffset).Expand(radius);
				if (collider.Contains(startModel)) startModel = NavigationUtils.GetNearestOutOfBounds(collider, startModel);

				result.Add(View.Model2View(startModel));

				if (collider.Contains(endModel))
				{
					endModel = NavigationUtils.GetNearestOutOfBounds(collider, endModel);
					// A moved end point gets the 0.1 height used by the other detour points.
					end = HeightedViewPos(endModel);
				}

				if (collider.InteriorIntersects(startModel, endModel))
				{
					GetEnvelopingPath(ref startModel, ref endModel, collider, result);
				}
			}
			result.Add(end);
		}

		public static void DrawPath(List<Vector3> path)
		{
		}
	}
}
