using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using static Unity.Utils.BitGrid;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
	/// <summary>
	/// Контроллер соседей зданий.
	/// Следит за сеткой GridForRects и при её изменении обновляет всех своих подписчиков
	/// </summary>
	public class NeighborsController2 {
		/// <summary>
		/// Стороны, непосредственно прилегающие к клетке
		/// </summary>
		private const Side NearSide = Side.Left | Side.Right | Side.Up | Side.Down;
		
		/// <summary>
		/// Сетка клеток под зданиями
		/// </summary>
		private readonly GridForRects _grid;

		/// <summary>
		/// Хранилище информации о стенках, необходимо когда мы двигаем стену
		/// </summary>
		private readonly WallInfo[] _walls;

		/// <summary>
		/// Необходимо сделать Refresh ?
		/// </summary>
		private bool _needRefresh;
		
		/// <summary>
		/// объекты, которые нужно обновить
		/// </summary>
		private readonly IList<IComponentForCityObject> _toUpdate = new List<IComponentForCityObject>(256);

		/// <summary>
		/// задает размер тени, уже в координатах графики
		/// </summary>
		private Vector4 _lastBaseRect ;
		
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="grid">сетка с зданиями</param>
		public NeighborsController2(GridForRects grid) {
			// Subscribing here means any change to the grid only sets a flag; the rebuild waits
			// for the next Update, so several changes in one frame cost one Refresh.
			_grid = grid;
			_grid.OnUpdate += NeedRefresh;
			// One WallInfo slot per grid cell, indexed the same way as GetIndex, so wall data can
			// be looked up by position without a dictionary.
			_walls = new WallInfo[_grid.Length];
		}

		/// <summary>
		/// Объекты для которых мы считаем соседей
		/// </summary>
		public IEnumerable<IComponentForCityObject> ComponentForCityObject { get; set; }

		/// <summary>
		/// Нужно ли стены подключать к двигающимся зданиям
		/// </summary>
		public bool ConnectWallsToMoving { get; set; }
		
		/// <summary>
		/// Явно вызывает обновление на следующем Update. Если и так будет обновление, то впустую
		/// </summary>
		public void NeedRefresh() {
			_needRefresh = true;
		}

		/// <summary>
		/// Обновить все объекты. Это надо чтобы при скажем установке здания обновлись соседи
		/// </summary>
		public void Refresh() {
			_needRefresh = false;
			// Starts inverted (min corner at 1000, max at -1000) so the first Union replaces it;
			// with no components the rect stays inverted.
			var baseRect = FRect.FromCorners((FInt)1000, (FInt)1000, (FInt)(-1000), (FInt)(-1000));
			_toUpdate.Clear();
			// Wall records are rebuilt from scratch each refresh, so a wall that was removed
			// leaves no stale neighbour data behind.
			Array.Clear(_walls, 0, _walls.Length);
			foreach (var comp in ComponentForCityObject) {
				var rect = comp.Rect;
				baseRect.Union(rect);
				
				_toUpdate.Add(comp);

				var buildingComponentForBuilding = comp as IComponentForBuilding;
				if (buildingComponentForBuilding != null) { //обновляем также стены
					if (buildingComponentForBuilding.Building != null &&
					    buildingComponentForBuilding.Building.Description != null &&
					    buildingComponentForBuilding.Building.Description.SpecialType == SpecialBuilding.Wall
					) {
						// Walls are recomputed here, during the same pass, so GetWallData answers
						// from this refresh before UpdateModel runs.
						UpdateWall(buildingComponentForBuilding.Building.Position);
					}					
				}
			}

			var v1 = View.Model2View(baseRect.X1, baseRect.Y1);
			var v2 = View.Model2View(baseRect.X2, baseRect.Y2);
			// The shadow rect is widened by one view unit on each side, e.g. model corners mapping
			// to x 2..10 give x 1..11.
			_lastBaseRect.Set(v1.x - 1, v1.z - 1, v2.x + 1, v2.z + 1);
		}

		/// <summary>
		/// Вызывается Update'ом объекта. Чтобы не было бесполезных вызовов на компонентах
		/// </summary>
		public void Update() {
			if (_needRefresh) {
				Refresh();
			}
			// Refresh fills the list; it is cleared after the calls so each component's
			// UpdateModel runs once per refresh.
			if (_toUpdate.Count > 0) {
				for (var i = 0; i < _toUpdate.Count; i++) {
					_toUpdate[i].UpdateModel();
				}

				_toUpdate.Clear();
			}
			//задаем прямоугольник графике
			Share.Graphics.BaseShadowRect = _lastBaseRect;
		}
		
		/// <summary>
		/// Выбран ли данный объект (находится ли он среди пропускаемых объектов сетки)
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool IsSelected(ICityObject obj) {
			var grid = _grid as GridForBuildings;
			if (grid != null && grid.SkipObjects != null) {
				// Compared through OriginalObject so a moving copy of an object still counts as
				// selected.
				var origObj = MovingObjectUtils.OriginalObject(obj);
				for (var i = 0; i < grid.SkipObjects.Count; i++) {
					if (MovingObjectUtils.OriginalObject(grid.SkipObjects[i]) == origObj) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Возвращает всех соседей для разных компонент кроме текущей. 
		/// Если соседи не найдены, то пустота
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		public IEnumerable<KeyValuePair<IComponentForCityObject, Side>> GetNeighborBuildings(FRect rect) {
			foreach (var comp in ComponentForCityObject) {
				var r = comp.Rect;
				// Equal rects are treated as the object itself and skipped; two different objects
				// with the same rect are also skipped.
				if (rect != r) {
					var res = GetSide(comp.Rect, rect);
					if (res != Side.None) {
						yield return new KeyValuePair<IComponentForCityObject, Side>(comp, res);
					}
				}
			}
		}

		/// <summary>
		/// Возвращает стороны объекта, свободные на 2 клетки
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public Side GetFreeSides(ICityObject obj) {
			var rect = obj.Rect();
			var near = Side.None;
			var x = rect.X1.IntValue;
			var y = rect.Y1.IntValue;
			var w = rect.X2.IntValue - x;
			var h = rect.Y2.IntValue - y;
			// Each side needs two free rows or columns; a single free line next to the object is
			// not enough.
			if (_grid.IsHLineFree(x, y - 1, w, 504) &&
			    _grid.IsHLineFree(x, y - 2, w, 504)
			) {
				near |= Side.Down;
			}
			if (_grid.IsHLineFree(x, y + h, w, 504) &&
			    _grid.IsHLineFree(x, y + h + 1, w, 504)
			) {
				near |= Side.Up;
			}
			if (_grid.IsVLineFree(x - 1, y, h, 504) &&
			    _grid.IsVLineFree(x - 2, y, h, 504)
			) {
				near |= Side.Left;
			}					
			if (_grid.IsVLineFree(x + w, y, h, 504) &&
			    _grid.IsVLineFree(x + w + 1, y, h, 504)
			) {
				near |= Side.Right;
			}
			return near;
		}

		/// <summary>
		/// Определяет, находится ли объект внутри базы.
		/// Проверяет кольцо клеток вокруг объекта, а там где оно занято - ещё и следующее кольцо снаружи
		/// </summary>
		/// <param name="obj">Объект</param>
		/// <returns></returns>
		public bool IsInsideBase(ICityObject obj) {
			var rect = obj.Rect();
			var x = rect.X1.IntValue;
			var y = rect.Y1.IntValue;
			var w = rect.X2.IntValue - x;
			var h = rect.Y2.IntValue - y;
			var rightFilled = false;
			var leftFilled = false;
			var upFilled = false;
			var downFilled = false;
			// The ring is checked one cell wider on each end so the corners are included; any side
			// with nothing in mask 40 means the object is outside.
			var r = _grid.CheckHLine(x - 1, y - 1, w + 2, 40);
			if (r == 0) {
				return false;
			}
			if ((r & 32) != 0) {
				upFilled = true;
			}
			r = _grid.CheckHLine(x - 1, y + h, w + 2, 40);
			if (r == 0) {
				return false;
			}
			if ((r & 32) != 0) {
				downFilled = true;
			}
			r = _grid.CheckVLine(x - 1, y, h, 40);
			if (r == 0) {
				return false;
			}
			if ((r & 32) != 0) {
				leftFilled = true;
			}
			r = _grid.CheckVLine(x + w, y, h, 40);
			if (r == 0) {
				return false;
			}
			if ((r & 32) != 0) {
				rightFilled = true;
			}
			//проверяем снаружи
			if (upFilled && _grid.CheckHLine(x - 2, y - 2, w + 4, 8) == 0) {
				return false;
			}
			if (downFilled && _grid.CheckHLine(x - 2, y + h + 1, w + 4, 8) == 0) {
				return false;
			}
			if (leftFilled && _grid.CheckVLine(x - 2, y - 1, h + 2, 8) == 0) {
				return false;
			}
			if (rightFilled && _grid.CheckVLine(x + w + 1, y - 1, h + 2, 8) == 0) {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Оптимальный способ проверить есть ли здесь чтонибудь
		/// </summary>
		/// <returns></returns>
		public bool IsEmpty(int x, int y) {
			var state = _grid[x, y];
			return (state & 504) == 0;
		}
		
		/// <summary>
		/// Возвращает информацию по домам возле стен и структуру с их WallParts
		/// Реализован минимальный доступ, чтобы не создавать нового объекта выдачи
		/// </summary>
		/// <param name="position">координаты стены</param>
		/// <param name="neighbourBigBuildings"></param>
		/// <param name="neighbourWalls"></param>
		/// <param name="smallIslands"></param>
		public void GetWallData(FVector position, out Side neighbourBigBuildings, out Side neighbourWalls, out Side smallIslands) {
			int index;
			var x = position.XInt;
			var y = position.YInt;
			// Outside the grid a default WallInfo is returned, so every out value is Side.None.
			var model = _grid.GetIndex(x, y, out index) ? _walls[index] : new WallInfo();
			neighbourBigBuildings = model.NeighbourBigBuildings;
			neighbourWalls = model.NeighbourWalls;
			smallIslands = model.SmallIslands;
		}

		/// <summary>
		/// обновляет информацию о соседях стены
		/// </summary>
		/// <param name="position">позиция стены</param>
		private void UpdateWall(FVector position) {
			var x = position.XInt;
			var y = position.YInt;
			if (!_grid.InsideGrid(x, y)) {
				return;
			}
			// With ConnectWallsToMoving the mask adds bit 64 so walls also join cells held by
			// moving objects.
			var mask = ConnectWallsToMoving ? 96 : 32;

			var neighbourWalls = _grid.GetCorner24Type(x, y, mask);
			Side neighbourBigBuildings;
			Side smallIslands;
			
			// Without a directly adjacent wall, buildings and islands are left as None and the
			// second grid scan is skipped.
			if ((neighbourWalls & NearSide) == 0) {
				//ничего нет и нет смысла проверять все что будет ниже
				neighbourBigBuildings = Side.None;
				smallIslands = Side.None;
			} else {
				neighbourBigBuildings = _grid.GetCorner24Type(x, y, ConnectWallsToMoving ? 24 : 8);
				smallIslands = WallUtils.CalcSmallIslands(neighbourBigBuildings, neighbourWalls);
			}
			
			int index;
			if (_grid.GetIndex(x, y, out index)) {
				_walls[index] = new WallInfo { 
					NeighbourBigBuildings = neighbourBigBuildings, 
					NeighbourWalls = neighbourWalls,
					SmallIslands = smallIslands
				};
			}
		}
		
		/// <summary>
		/// определяет где стоит объект относительно от базового объекта
		///		 узнает left так
		///		val = orig.X1 – other.X2
		///		return val == 0 ? Left : val == 1 ? Left1 : None;
		/// </summary>
		/// <param name="orig">Объект к которому ищем соседей</param>
		/// <param name="other">Сосед</param>
		/// <returns>Сторона где живет сосед. Если объекты не соседи, то None</returns>
		private static Side GetSide(FRect orig, FRect other) {
			var result = Side.None;
			// Raw values are shifted by 8 to get whole cells; a gap of 0 means touching and 1
			// means one free cell between.
			var left = (orig.X1.RawValue - other.X2.RawValue) >> 8;
			var right = (other.X1.RawValue - orig.X2.RawValue) >> 8;
			var up = (other.Y1.RawValue - orig.Y2.RawValue) >> 8;
			var down = (orig.Y1.RawValue - other.Y2.RawValue) >> 8;
			// Both up and down negative means the rects overlap vertically, so the neighbour is
			// beside, not diagonal.
			if (up < 0 && down < 0) {//по горизонтали
				if (left == 0) {
					result = Side.Left;
				} else if (left == 1) {
					result = Side.Left1;
				} else if (right == 0) {
					result = Side.Right;
				} else if (right == 1) {
					result = Side.Right1;
				}
			} else if (right < 0 && left < 0) {//по вертикали
				if (down == 0) {
					result = Side.Down;
				} else if (down == 1) {
					result = Side.Down1;
				} else if (up == 0) {
					result = Side.Up;
				} else if (up == 1) {
					result = Side.Up1;
				}
			} else if (up == 0) {//ряд выше
				if (left == 0) {
					result = Side.LeftUp;
				} else if (left == 1) {
					result = Side.LeftLeftUp1;
				} else if (right == 0) {
					result = Side.RightUp;
				} else if (right == 1) {
					result = Side.RightRightUp1;
				}
			}
			else if (up == 1) {//ряд выше 2 раза
				if (left == 0) {
					result = Side.LeftUpUp1;
				} else if (left == 1) {
					result = Side.LeftUp1;
				} else if (right == 0) {
					result = Side.RightUpUp1;
				} else if (right == 1) {
					result = Side.RightUp1;
				}
			}  else if (down == 0) {//ряд ниже
				if (left == 0) {
					result = Side.LeftDown;
				} else if (left == 1) {
					result = Side.LeftLeftDown1;
				} else if (right == 0) {
					result = Side.RightDown;
				} else if (right == 1) {
					result = Side.RightRightDown1;
				}
			} else if (down == 1) {//ряд ниже 2 раза
				if (left == 0) {
					result = Side.LeftDownDown1;
				} else if (left == 1) {
					result = Side.LeftDown1;
				} else if (right == 0) {
					result = Side.RightDownDown1;
				} else if (right == 1) {
					result = Side.RightDown1;
				}
			}	
			return result;
		}

		/// <summary>
		/// Запись о соседях стены
		/// 
		/// Записывается при каждом обновлении, чтобы можно было получить данные о стене при её передвижении
		/// </summary>
		private struct WallInfo {
			/// <summary>
			/// маски где стоят соседи которые перестраивают стену (Например дома и обстаклы)
			/// </summary>
			public Side NeighbourBigBuildings;

			/// <summary>
			/// маски соседних стен
			/// </summary>
			public Side NeighbourWalls;

			/// <summary>
			/// стены одиночки
			/// </summary>
			public Side SmallIslands;
		}
	}
}
