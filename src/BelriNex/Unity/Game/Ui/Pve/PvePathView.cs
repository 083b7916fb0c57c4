/*
 * Builds and draws the ship's PvE route as pooled cell prefabs under one root object. While
 * editing, the user grows Path one orthogonal cell at a time, through arrow clicks, AddPoint or an
 * auto-routed fly-to. Every change ends in Redraw, which turns the ship cell plus Path (or the
 * running or returning server path) into PathDisplay entries through CalcPathType and
 * CalcRotation. Redraw then places the prefabs, reports warnings and enables the neighbor arrows.
 * An optional tutorial path limits which cells are accepted and can draw its remaining tail.
 * UpdateShipPosition, called separately, moves and scales the ring around the ship and feeds its
 * centre and radius to a global shader vector.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components.Pve;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game.Ui.Pve
{
    //Отображение и расчет пути корабля и его действий.
    public class PvePathView
    {
        /// <summary>
        /// Reasons a fly-to request is refused; ShowWarning maps each one to a localization key.
        /// </summary>
        private enum FlyError
        {
            None,
            InAnimation,
            InSailing,
            InTutorial,
            InPlace,
            Unavailable,
            NotSafe,
            EndsOnHq
        }

        /// <summary>
        /// Selects which prefab set from DisplayPath draws a cell.
        /// </summary>
        private enum PathColor
        {
            Planned,
            OverSmall,
            OverBig,
            Done,
            Back,
            Tutorial,
        }

        private enum PathElement
        {
            //источник (на базе или не существует уже)
            Begin,
            //конец без действия
            End,
            //ровный простой
            Line,
            //поворот
            Rotate,
            //действие соло
            Action,
            //поворот с действием
            ActionRotate,
            //действие с  концом
            ActionEnd
        }

        /// <summary>
        /// One cell of the drawn route. Error holds a localization key, or null when the cell is
        /// fine.
        /// </summary>
        private struct PathDisplay
        {
            public PathElement Type;
            public Vector Position;
            public Rotation Rotation;
            public PathColor Color;
            public string Error;
        }

        private struct TutorialSection
        {
            public int StartIndex;
        }

        /// <summary>
        /// Called with an error key and a cell for each erroneous cell; Redraw calls it with null
        /// when no cell has an error.
        /// </summary>
        private readonly Action<string, Vector> _doShowWarning;
        private readonly Func<bool> _canEditPath;
        private readonly GameObject _root;
        private readonly Transform _rootTransform;
        private readonly PveArrows _neighborArrows;
        private readonly PoolManager _pool;
        private readonly GameObject _circleAroundShip;

        // Точки пути, [0] должен быть рядом с начальной позиции корабля Map.Path.Position
        // Список включает только то, что уже нарисовано.
        public readonly List<Vector> Path = new List<Vector>();

        // Временные точки пути для расчета перегруза, а так же расчета дополнительного расстояния при экспресс полете.
        private readonly List<int> _tempOverloadPoints = new List<int>();
        /// <summary>
        /// Shared scratch list: Redraw fills it with the ship cell plus Path, and CheckFlyTo fills
        /// it with the found route. OnClickFlyTo finishes copying from it before OnPathChanged
        /// redraws and clears it.
        /// </summary>
        private readonly List<Vector> _tempPath = new List<Vector>();
        private readonly List<Vector> _tmpSubList = new List<Vector>();

        //Кэш по перерисовке. 
        private List<PathDisplay> _pathDisplay = new List<PathDisplay>();
        /// <summary>
        /// Current ring scale, moving towards 1 or 0.2; also used to scale the radius sent to the
        /// shader.
        /// </summary>
        private float _scaleCircleAroundShip = 1f;
        /// <summary>
        /// The last vector sent to the shader, stored as (x, local z, radius).
        /// </summary>
        private Vector3 _globalPathHole;
        /// <summary>
        /// True when the last edit-mode redraw found an error cell. While it is set, AddPoint
        /// refuses to extend the path and CheckFlyTo answers NotSafe.
        /// </summary>
        private bool _wrongPath;
        private Vector3 _worldHqPosition;
        /// <summary>
        /// End prefab instance that lies on the HQ cell, hidden once the ring shrinks.
        /// </summary>
        private GameObject _hqCell;
        /// <summary>
        /// When set, the next UpdateShipPosition snaps the ring to its target scale instead of
        /// animating it.
        /// </summary>
        private bool _skipScaleCircleAroundShip;

        private IList<Vector> _tutorialPath;
        private bool _tutorialPathStrong;
        /// <summary>
        /// Tutorial cells at or beyond this index are not drawn; 0 draws no tutorial tail.
        /// </summary>
        private int _tutorialPathEndIndex;

        /// <summary>
        /// One-entry cache for CanFlyTo; Redraw invalidates it.
        /// </summary>
        private Vector _lastCanFlyToPos;
        private bool _lastCanFlyTo;

        private readonly HashSet<Vector> _tmpAddPath = new HashSet<Vector>();

        private const float SpeedScaleCircleAroundShip = 2.0f;
        private const string PveErrorOverload = "Pve.ErrorOverload";
        private const string PveErrorNoArmy = "Pve.ErrorNoArmy";
        private const string PveErrorDangerous = "Pve.ErrorDangerous";
        private const float PathHoleCircleRadius = 2.15f;
        private const float HqRadiusDisableCircle = 2.0f;
        private const float MinYDisableCircle = -1.8f;

        /// <summary>
        /// Places the root 0.3 units below the parent. The ring around the ship is created only if
        /// its prefab is set, but the arrows prefab is always instantiated.
        /// </summary>
        public PvePathView(Transform parent, Action<string, Vector> doShowWarning, Func<bool> canEditPath)
        {
            _doShowWarning = doShowWarning;
            _canEditPath = canEditPath;
            _root = new GameObject("PvePathView");
            _rootTransform = _root.transform;
            _rootTransform.SetParent(parent, false);
            _rootTransform.localPosition = new Vector3(0, -0.3f, 0);

            PveLinks links = Share.PrefabLinks.PveLinks;

            if (links.DisplayPath.CircleAroundShip != null)
            {
                _circleAroundShip = UnityEngine.Object.Instantiate(links.DisplayPath.CircleAroundShip);
                _circleAroundShip.transform.SetParent(_rootTransform, false);
            }

            _pool = new PoolManager(_rootTransform);

            GameObject prefab = UnityEngine.Object.Instantiate(links.DisplayPath.Arrows);
            prefab.transform.SetParent(_rootTransform, false);
            _neighborArrows = prefab.GetComponent<PveArrows>();
        }

        public PveMap Map { get { return Share.User.Pve.Map; } }
        public PveConfig Config { get { return Share.User.Config.Pve; } }
        public Vector ShipPosition { get { return Map.Path.Position; } }
        public Vector CursorPosition { get { return Path.Count <= 0 ? ShipPosition : Path[Path.Count - 1]; } }
        /// <summary>
        /// Without a drawn path, this is the last server path point, or the ship cell while
        /// returning or when the server path has no points.
        /// </summary>
        public Vector LastPosition { get { return Path.Count > 0 ? Path[Path.Count - 1] : ((Map.Path.Seen.Return || Map.Path.Points.Count <= 0) ? Map.Path.Position : Map.Path.Points[Map.Path.Points.Count - 1]); } }
        public bool HasNewPath { get { return Path.Count > 0 && Share.PveAnimator.EditMode; } }

        public void SetVisible(bool visible)
        {
            // Only a real change of visibility arms the scale snap.
            if (_root.activeSelf == visible)
                return;
            _skipScaleCircleAroundShip = true;
            _root.SetActive(visible);
        }

        public bool IsCorrectStartDrawPoint(Vector pos, Vector2 screenPosition)
        {
            // A strong tutorial path accepts only its own cells.
            if (_tutorialPath != null && _tutorialPathStrong)
                return _tutorialPath.Contains(pos);
            if (ShipPosition == pos || Path.Contains(pos))
                return true;
            Collider collider = Share.Graphics.Camera3D.ScreenToCollider(screenPosition);
            // A press on one of the neighbor arrows also counts as a valid start.
            if (collider != null && _neighborArrows.ApplyClick(collider) >= 0)
                return true;
            return false;
        }

        public void Reset()
        {
            Path.Clear();
            _wrongPath = false;
            _skipScaleCircleAroundShip = true;
            // Clears the planned time shown by PvePathInfo.
            Share.PveAnimator.EditPathTimelength = TimeSpan.Zero;
        }

        public bool ApplyClick(Collider collider)
        {
            // A negative index means the collider is not one of the arrows.
            int index = _neighborArrows.ApplyClick(collider);
            if (index < 0)
                return false;
            if (_canEditPath())
            {
                Vector pos = PveUtils.NeighborsDelta[index];
                pos += CursorPosition;
                AddPoint(pos);
            }
            // True means the arrow consumed the click, even when editing is not allowed and
            // nothing was added.
            return true;
        }

        public bool CanFlyTo(Vector pos)
        {
            if (_lastCanFlyToPos == pos)
                return _lastCanFlyTo;
            _lastCanFlyToPos = pos;
            // Passing a null result list checks reachability without storing a route.
            _lastCanFlyTo = CheckFlyTo(pos, null) == FlyError.None;
            return _lastCanFlyTo;
        }

        public void OnClickFlyTo(Vector pos)
        {
            FlyError error = CheckFlyTo(pos, _tempPath);
            if (error != FlyError.None)
            {
                ShowWarning(error);
                return;
            }
            if (_tempPath.Count == 0) return;

            // Starts at 1, so the first entry of the found route is not added. Copying stops at
            // the first cell that CanMoveTo rejects, and what was added before it is kept.
            for (int i = 1; i < _tempPath.Count; i++)
            {
                Vector add = _tempPath[i];
                bool addOk = CanMoveTo(add, true);
                if (!addOk)
                {
                    Debug.LogWarning("Error add auto-path point=" + add);
                    break;
                }
                Path.Add(add);
            }
            OnPathChanged();
        }

        public Vector? GetNearbyPathPoint(Vector pos)
        {
            Vector ship = ShipPosition;
            // Returns the first neighbor, in NeighborsDelta order, that is on the path or is the
            // ship cell.
            foreach (Vector delta in PveUtils.NeighborsDelta)
                if (Path.Contains(pos + delta) || pos + delta == ship)
                    return pos + delta;
            return null;
        }

        public void Redraw()
        {
            bool editMode = Share.PveAnimator.EditMode;
            PvePath path = Map.Path;
            SeenPath seen = path.Seen;

            // Leaving edit mode drops any unfinished drawn path.
            if (!editMode && Path.Count > 0)
                Reset();

            _pathDisplay.Clear();
            // Invalidates the CanFlyTo cache, since a path change can change its answer for any
            // position with a non-negative X.
            _lastCanFlyToPos.X = -1;

            TimeSpan length;
            if (editMode)
            {
                _tempPath.Clear();
                _tempPath.Add(ShipPosition);
                _tempPath.AddRange(Path);

                // The edit path begins at the ship cell, so with the default startIndex 1 that
                // cell is drawn as Begin, colored Done.
                _wrongPath = CalcPathType(_tempPath, false, false, false, ref _pathDisplay, out length);
                Share.PveAnimator.EditPathTimelength = length;

                //добавим к EditMode показ остатка пути из туториала
                if (_tutorialPath != null)
                {
                    // If the cursor is not on the tutorial path, IndexOf gives -1, which
                    // CalcPathType clamps to 0. For example, a cursor at tutorial index 2 with end
                    // index 5 draws tutorial cells 2 to 4.
                    int startIndex = _tutorialPath.IndexOf(CursorPosition);
                    if (startIndex + 1 < _tutorialPathEndIndex)
                        CalcPathType(_tutorialPath, false, false, true, ref _pathDisplay, out length, startIndex, _tutorialPathEndIndex);
                }
            }
            else
            {
                Share.PveAnimator.EditPathTimelength = TimeSpan.Zero;

                bool fullReturnedPath = path.Return.Count > 0;
                // The return route is drawn when the seen state says returning, or when the
                // animator already sits on its first cell with no pending event there. Otherwise
                // the outbound points are drawn, and points up to the seen index come out colored
                // Done.
                if (seen.Return || fullReturnedPath && Share.PveAnimator.GetPosition() == path.Return[0] && !Share.PveAnimator.HasEventAtShipPosition())
                    CalcPathType(path.Return, false, true, false, ref _pathDisplay, out length, startIndex: 1);
                else
                    CalcPathType(path.Points, true, false, false, ref _pathDisplay, out length, startIndex: (path.Seen.GetPointIndex() + 1));
            }

            bool hasWarning = false;
            Vector hq = Map.Path.HqPosition;
            _worldHqPosition = ViewPve.CellCenter2View(hq);

            _hqCell = null;

            // All instances go back to the pool and are taken again, so every Redraw rebuilds the
            // whole route.
            _pool.ReturnAllToPool();
            for (int i = 0; i < _pathDisplay.Count; i++)
            {
                PathDisplay pd = _pathDisplay[i];
                GameObject prefab = GetPathPrefab(pd.Type, pd.Color);
                GameObject instance = _pool.GetFromPool(prefab);
                instance.transform.localPosition = ViewPve.CellCenter2View(pd.Position);
                // Each Rotation step turns the prefab by 90 degrees around Y.
                instance.transform.localRotation = Quaternion.Euler(0, (int)pd.Rotation * 90, 0);
                if (pd.Type == PathElement.End && pd.Position == hq)
                    _hqCell = instance;
                if (pd.Error != null)
                {
                    _doShowWarning(pd.Error, pd.Position);
                    hasWarning = true;
                }
            }

            if (!hasWarning)
                _doShowWarning(null, default(Vector));

            // Arrows are enabled only while editing, when editing is allowed and no cell shows a
            // warning. Each direction is enabled separately if that neighbor passes CanMoveTo.
            bool arrowPossible = _canEditPath() && !hasWarning && editMode;
            _neighborArrows.UpdateArrows(CursorPosition,
                arrowPossible && CanMoveTo(CursorPosition + PveUtils.NeighborsDelta[0], true),
                arrowPossible && CanMoveTo(CursorPosition + PveUtils.NeighborsDelta[1], true),
                arrowPossible && CanMoveTo(CursorPosition + PveUtils.NeighborsDelta[2], true),
                arrowPossible && CanMoveTo(CursorPosition + PveUtils.NeighborsDelta[3], true));
        }

        public void UpdateShipPosition(Vector3 shipPosition, bool moveToBase)
        {
            if (_circleAroundShip == null)
                return;

            Vector3 cir2Ship = _worldHqPosition - shipPosition;
            cir2Ship.y = 0;
            // True only when not heading to base, more than 2 units from HQ on the XZ plane and
            // not below y -1.8. True gives a target scale of 1, false gives 0.2.
            bool hideCircle = !moveToBase && cir2Ship.sqrMagnitude > HqRadiusDisableCircle*HqRadiusDisableCircle && shipPosition.y >= MinYDisableCircle;
            float circleScale = hideCircle ? 1f : 0.2f;

            if (_skipScaleCircleAroundShip)
            {
                _skipScaleCircleAroundShip = false;
                if (_scaleCircleAroundShip != circleScale)
                {
                    _scaleCircleAroundShip = circleScale;
                    _circleAroundShip.transform.localScale = new Vector3(_scaleCircleAroundShip, _scaleCircleAroundShip, _scaleCircleAroundShip);
                }
            }

            Vector3 circlePosition = Vector3.back;

            // Once the ring has shrunk to about 0.2 near HQ, it is hidden together with the End
            // cell on HQ.
            if (!hideCircle && _scaleCircleAroundShip <= 0.21f)
            {
                if (_circleAroundShip.activeSelf)
                    _circleAroundShip.SetActive(false);

                if (_hqCell != null)
                {
                    _hqCell.SetActive(false);
                    _hqCell = null;
                }
            }
            else
            {
                if (!_circleAroundShip.activeSelf)
                    _circleAroundShip.SetActive(true);

                if (moveToBase)
                {
                    circlePosition = _globalPathHole;
                    // _globalPathHole keeps local z in y, so this moves it back into z before the
                    // shared swizzle below.
                    circlePosition.z = circlePosition.y;
                }
                else
                    circlePosition = _rootTransform.InverseTransformPoint(shipPosition);

                circlePosition.y = 0.1f;

                _circleAroundShip.transform.localPosition = circlePosition;

                if (_scaleCircleAroundShip != circleScale)
                {
                    _scaleCircleAroundShip = Mathf.MoveTowards(_scaleCircleAroundShip, circleScale, SpeedScaleCircleAroundShip * Time.deltaTime);
                    _circleAroundShip.transform.localScale = new Vector3(_scaleCircleAroundShip, _scaleCircleAroundShip, _scaleCircleAroundShip);
                }
            }

            // Packs the vector as (x, local z, radius) for the shader. While hidden this is (0,
            // -1, 2.15 times the scale).
            circlePosition.y = circlePosition.z;
            circlePosition.z = PathHoleCircleRadius * _scaleCircleAroundShip;
            if (_globalPathHole != circlePosition)
            {
                _globalPathHole = circlePosition;
                Shader.SetGlobalVector("_gPVE_PathHole_Center_Radius", circlePosition);
            }
        }

        private bool CanMoveTo(Vector pos, bool checkSelfCross)
        {
            // Valid cells are inside the map, revealed and not an isle, and no further step is
            // allowed once a drawn path ends on HQ. With checkSelfCross, the cell also must not
            // revisit the cursor, the ship or the path, and must lie on a strong tutorial path if
            // one is set.
            return Map.ConfigMap.InMap(pos) && Map.Revealed(pos)
                && !Map[pos].Isle
                && (Path.Count <= 0 || CursorPosition != Map.Path.HqPosition)
                && (!checkSelfCross || (pos != CursorPosition && pos != ShipPosition && !Path.Contains(pos) && (_tutorialPath == null || !_tutorialPathStrong || _tutorialPath.Contains(pos))));
        }

        public bool AddPoint(Vector pos)
        {
            if (!_canEditPath())
                return false;
            if (_tutorialPath != null && _tutorialPathStrong && !_tutorialPath.Contains(pos))
                return false;

            // Clicking a cell already on the path cuts off everything after it.
            int index = Path.IndexOf(pos);
            if (index >= 0)
            {
                if (Path.Count == index + 1)
                    return false; // click on CursorPosition. nothink to do

                while (Path.Count > index + 1)
                    Path.RemoveAt(Path.Count - 1);
            }
            else
            {
                if (pos == ShipPosition)
                {
                    // Clicking the ship cell discards the whole drawn path.
                    Reset();
                }
                else
                {
                    if (_wrongPath)
                        return false;
                    Vector delta = pos - CursorPosition;
                    // A diagonal step is split into two orthogonal steps, trying the horizontal
                    // one first. From cursor (3,3) to (4,4) it tries (4,3), then (3,4); each step
                    // goes through AddPoint, so each one redraws and rechecks.
                    if (Mathf.Abs(delta.X) == 1 && Mathf.Abs(delta.Y) == 1)
                    {
                        Vector add = delta;
                        add.Y = 0;
                        Vector realAdd = add + CursorPosition;
                        if (!CanMoveTo(realAdd, true))
                        {
                            add = delta;
                            add.X = 0;
                            realAdd = add + CursorPosition;
                        }

                        if (!CanMoveTo(realAdd, true))
                            return false;
                        if (!AddPoint(realAdd))
                            return false;
                        return AddPoint(pos);
                    }
                    // Only one of the four orthogonal neighbors of the cursor may be appended.
                    if (Mathf.Abs(delta.X) + Mathf.Abs(delta.Y) != 1)
                        return false;
                    // The self-cross check is skipped here because the cell is already known not
                    // to be in Path or the ship cell.
                    if (!CanMoveTo(pos, false))
                        return false;
                    Path.Add(pos);
                }
            }

            OnPathChanged();
            return true;
        }

        public void SetTutorialPath(IList<Vector> tutorialPath, bool strong)
        {
            _tutorialPath = tutorialPath;
            _tutorialPathStrong = strong;
            // Resets the tutorial end to 0, so no tutorial tail is drawn until SetTutorialEndIndex
            // is called; this also redraws.
            SetTutorialEndIndex(0);
        }

        public void ResetTutorialPath()
        {
            _tutorialPath = null;
            SetTutorialEndIndex(0);
        }

        public void SetTutorialEndIndex(int endIndex)
        {
            _tutorialPathEndIndex = endIndex;
            Redraw();
        }

        public void Exit()
        {
            _tutorialPath = null;
            // Does not redraw; the pool is cleared directly.
            _pool.Clear();
        }

        private void OnPathChanged()
        {
            if (Path.Count > 0)
            {
                // In edit mode the ship turns to face the first step of the new path.
                Rotation rot = PveAnimator.GetDir(ShipPosition, Path[0]);
                Share.PveAnimator.SetShipRotateInEditMode(rot);

                AudioSoundExt.Play(AudioSounds.PvePathBuild);
            }
            Redraw();
        }

        //Если end < 0 то встает максимально возможная граница
        private bool CalcPathType(IList<Vector> points, bool running, bool returning, bool tutorial, ref List<PathDisplay> output, out TimeSpan timeLength, int startIndex = 1, int endIndex = -1)
        {
            // Fills output with one entry per cell and returns true if any entry has an error. The
            // time length is computed only for the edit path (not running, returning or tutorial).
            timeLength = TimeSpan.Zero;
            if (startIndex < 0)
                startIndex = 0;
            if (endIndex < 0 || endIndex > points.Count)
                endIndex = points.Count;
            if (endIndex <= startIndex)
                return false;

            _tempOverloadPoints.Clear();

            if (!returning && !running && !tutorial && startIndex < endIndex)
            {
                _tmpSubList.Clear();
                for (int i = startIndex; i < endIndex; i++)
                    _tmpSubList.Add(points[i]);

                // Besides the sail time plus the exploration time at the last cell, CalcPath fills
                // _tempOverloadPoints with an overload value for each step.
                timeLength = Map.Path.CalcPath(_tempOverloadPoints, _tmpSubList) + Map.Path.ExploreTime(points[endIndex - 1]);
            }

            bool hasError = false;
            // pred continues from the last entry already in output, so a tutorial tail chains its
            // rotation onto the edit path before it.
            Vector pred = output.Count > 0 ? output[output.Count - 1].Position : default(Vector);
            
            // что бы обреззать не доделанные элементы, вместо сложных пересчетов.
            int index = 0;
            // Non-tutorial paths are drawn from index 0 so that the cells before startIndex appear
            // as Done; tutorial paths start at startIndex.
            if (tutorial)
                index = startIndex;
            
            for (; index < endIndex; index++)
            {
                Rotation rot;
                PathElement type;
                bool itsStart = !tutorial ? index == 0 : index == startIndex;
                Vector cur = CalcRotation(points, index, pred, itsStart, returning, out rot, out type);
                string error = null;
                PathColor color;
                if (tutorial)
                {
                    color = PathColor.Tutorial;
                }
                else
                {
                    if (returning)
                    {
                        color = PathColor.Back;
                    }
                    else if (index < startIndex)
                    {
                        color = PathColor.Done;
                    }
                    else if (running)
                    {
                        color = PathColor.Planned;
                    }
                    else
                    {
                        int overload = 0;
                        // The overload list is indexed from startIndex, offset by one; its entry 0
                        // is never read.
                        int overloadIndex = index - startIndex + 1;
                        if (overloadIndex > 0 && overloadIndex < _tempOverloadPoints.Count)
                            overload = _tempOverloadPoints[overloadIndex];

                        // For example, overload 50 gives OverSmall without an error, and 120 gives
                        // OverBig with the overload error.
                        color = overload < 33
                            ? PathColor.Planned
                            : (overload < 66 ? PathColor.OverSmall : PathColor.OverBig);

                        // A dangerous cell reports the no-army key when the ship has no units; an
                        // overload error applies only when the cell is not dangerous.
                        if (index > 0 && Dangerous(cur))
                            error = Map.Ship.HasUnits ? PveErrorDangerous : PveErrorNoArmy;
                        else
                        if (overload >= 100)
                            error = PveErrorOverload;
                    }
                }

                output.Add(new PathDisplay { Color = color, Error = error, Position = cur, Rotation = rot, Type = type, });

                if (error != null)
                    hasError = true;
                pred = cur;
            }

            return hasError;
        }

        /// <summary>
        /// Picks the element shape and rotation from the cell's neighbors: Begin at the start, End
        /// at the last point, Line when pred, cur and next share an axis, and Rotate otherwise.
        /// Each of the last three becomes its Action variant when ActionAtPos holds and the path is
        /// not returning.
        /// </summary>
        private static Vector CalcRotation(IList<Vector> points, int i, Vector pred, bool itsStart, bool returning, out Rotation rot, out PathElement type)
        {
            Vector cur = points[i];
            if (itsStart)
            {
                type = PathElement.Begin;
                // Min keeps a one-point path from reading past its end.
                rot = PveAnimator.GetDir(cur, points[Mathf.Min(i + 1, points.Count - 1)]);
            }
            else
            {
                bool hasAction = !returning && ActionAtPos(cur);
                if (i >= points.Count - 1) // last point
                {
                    type = !hasAction ? PathElement.End : PathElement.ActionEnd;
                    rot = PveAnimator.GetDir(pred, cur);
                }
                else
                {
                    Vector next = points[i + 1];
                    if (pred.X == cur.X && cur.X == next.X)
                    {
                        type = !hasAction ? PathElement.Line : PathElement.Action;
                        rot = Rotation.R0;
                    }
                    else if (pred.Y == cur.Y && cur.Y == next.Y)
                    {
                        type = !hasAction ? PathElement.Line : PathElement.Action;
                        rot = Rotation.R90;
                    }
                    else
                    {
                        type = !hasAction ? PathElement.Rotate : PathElement.ActionRotate;
                        // Low two bits hold the direction from cur back to pred, and the next two
                        // bits hold the direction to next. For example, 6 means direction 2
                        // towards pred and 1 towards next.
                        int dirs = (int)PveAnimator.GetDir(cur, pred) | (int)PveAnimator.GetDir(cur, next) << 2;
                        if (dirs == 6 || dirs == 9) // xXxx or xxXx 
                            rot = Rotation.R0; //left-right => O-
                        else if (dirs == 11 || dirs == 14) // xXXx or xxxX 
                            rot = Rotation.R90;
                        else if (dirs == 12 || dirs == 3) // XxxX or Xxxx
                            rot = Rotation.R180;
                        else if (dirs == 1 || dirs == 4) // Xxxx or Xxxx
                            rot = Rotation.R270; //O| => |
                        else
                            throw new Exception("Wrong path direction! " + pred + " => " + cur + " => " + next +" i =" + i);
                    }
                }
            }
            return cur;
        }

        private static bool Dangerous(Vector pos)
        {
            PveMap map = Share.User.Pve.Map;
            // A cell counts as dangerous only if it holds a fight that the map says cannot be won.
            PveFight fight = map[pos].Content as PveFight;
            return fight != null && !map.CouldDefeat(fight);
        }

        private static bool ActionAtPos(Vector pos)
        {
            PveMap map = Share.User.Pve.Map;
            ICellContent content = map[pos].Content;
            // Remote treasures are not drawn as actions.
            if (content != null && (content is PveFight || content is PveTreasure && !((PveTreasure)content).Remote))
                return true;

            // Events already recorded on the path also mark their cell as an action cell.
            IList<PveEvent> events = map.Path.Events;
            if (events != null)
                for (int i = 0; i < events.Count; i++)
                {
                    PveEvent e = events[i];
                    if (e.Position == pos)
                        if (e.Content is PveFightResult || e.Content is PvePickedTreasure)
                            return true;
                }
            return false;
        }

        private static GameObject GetPathPrefab(PathElement type, PathColor color)
        {
            // The color selects the prefab set and the element type selects the prefab inside it;
            // unknown values throw.
            PveLinks links = Share.PrefabLinks.PveLinks;
            DrawPath setup;
            switch (color)
            {
                case PathColor.Planned:
                    setup = links.DisplayPath.Planned;
                    break;

                case PathColor.OverSmall:
                    setup = links.DisplayPath.OverSmall;
                    break;

                case PathColor.OverBig:
                    setup = links.DisplayPath.OverBig;
                    break;

                case PathColor.Done:
                    setup = links.DisplayPath.Done;
                    break;

                case PathColor.Back:
                    setup = links.DisplayPath.Back;
                    break;

                case PathColor.Tutorial:
                    setup = links.DisplayPath.Tutorial;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("color", color, null);
            }

            switch (type)
            {
                case PathElement.Begin:
                    return setup.Begin;

                case PathElement.End:
                    return setup.End;

                case PathElement.Line:
                    return setup.Line;

                case PathElement.Rotate:
                    return setup.Rotate;

                case PathElement.Action:
                    return setup.Action;

                case PathElement.ActionRotate:
                    return setup.ActionRotate;

                case PathElement.ActionEnd:
                    return setup.ActionEnd;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        private FlyError CheckFlyTo(Vector pos, IList<Vector> resultPath)
        {
            if (resultPath != null)
                resultPath.Clear();

            // The order of checks decides which error is reported when several apply.
            if (ShipPosition == pos || Path.Contains(pos))
                return FlyError.InPlace;

            if (Map.Path.Status != PveStatus.Idle && Map.Path.Status != PveStatus.Explore)
                return FlyError.InSailing;

            if (!_root.activeSelf || !Share.PveAnimator.EditMode)
                return FlyError.InAnimation;

            if (!_canEditPath() || (_tutorialPath != null && _tutorialPathStrong))
                return FlyError.InTutorial;

            Vector hq = Map.Path.HqPosition;
            if (Path.Count > 0 && CursorPosition == hq)
                return FlyError.EndsOnHq;

            if (_wrongPath)
                return FlyError.NotSafe;

            // An unrevealed or island target is moved to an adjacent path cell, or else to the
            // nearest revealed cell the map finds from the cursor. If neither exists, the position
            // is kept and fails the check below.
            if (!Map.Revealed(pos) || Map[pos].Isle)
            {
                Vector? target = null;

                foreach (Vector delta in PveUtils.NeighborsDelta)
                    if (Path.Contains(pos + delta))
                    {
                        target = pos + delta;
                        break;
                    }

                if (!target.HasValue)
                    target = PveUtils.FindNearRevealed(pos, CursorPosition, Map);

                if (target != null)
                    pos = target.Value;
            }

            if (ShipPosition == pos || Path.Contains(pos))
                return FlyError.InPlace;
            if (!Map.Revealed(pos) || Map[pos].Isle)
                return FlyError.Unavailable;

            // Cells the route must avoid: the ship, the current path and HQ, unless HQ is itself
            // the destination.
            _tmpAddPath.Clear();
            _tmpAddPath.Add(ShipPosition);
            if (hq != pos)
                _tmpAddPath.Add(hq);
            for (int i = 0; i < Path.Count; i++)
                _tmpAddPath.Add(Path[i]);

            // The route search starts at the cursor; with a null list only success is checked.
            bool res = Map.FindSafePath(resultPath, CursorPosition, pos, _tmpAddPath);
            return res ? FlyError.None : FlyError.NotSafe;
        }

        private static void ShowWarning(FlyError error)
        {
            if (error == FlyError.None)
                return;
            string key;
            switch (error)
            {
                case FlyError.InSailing:
                    key = "Pve.Path.InSailing";
                    break;

                case FlyError.InAnimation:
                    key = "Pve.Path.InAnimation";
                    break;

                case FlyError.InTutorial:
                    key = "Pve.Path.InTutorial";
                    break;

                case FlyError.InPlace:
                    key = "Pve.Path.InPlace";
                    break;

                case FlyError.EndsOnHq:
                    key = "Pve.Path.EndsOnHq";
                    break;

                // Unavailable and NotSafe share this key.
                default:
                    key = "Pve.Path.Unavailable";
                    break;
            }

            MessageBoxLayer.Warning(LangUtils.Lang(key), true);
        }
    }
}
