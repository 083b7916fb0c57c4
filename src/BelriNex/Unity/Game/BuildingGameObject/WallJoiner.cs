/*
 * Decides which wall pieces, corner ground islands and air filler a wall segment shows, from the
 * black, white and small-island side bits that NeighborsController2 reports for its grid position.
 * UpdateEnvironment rebuilds that layout only while no battle has begun and only when the position
 * or bits change. SetWalls instead sets a fixed layout. PrepareForBattle or SetRuined freezes the
 * layout, and later NeighborDropDown and the Death setter hide, drop, damage or explode what was
 * built. Islands and filler are prefabs instantiated under this transform on demand and destroyed
 * when not wanted. WallUtils holds the shared bit logic, a neighbour-offset helper and a spiral
 * search for a spot for the next wall.
 */
using System;
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {
    public class WallJoiner : MonoBehaviour, IBuildingEnvironment, IShowDestroyed, IHomeRestore, IShowDeath, IComponent {
        /// <summary>
        /// Scene children set in the inspector. The four wall pieces are only toggled, never
        /// instantiated, and BaseBody is touched only when the wall dies.
        /// </summary>
        public GameObject BaseBody;
        public GameObject WallLeftForBuildingUp;
        public GameObject WallLeftForBuildingDown;
        public GameObject WallBottomForBuildingLeft;
        public GameObject WallBottomForBuildingRight;

        /// <summary>
        /// Prefabs cloned on demand into the matching _islandTo field. WallGroundLeftPrefab also
        /// supplies the WallIslandDamaged material warmed up in PrepareForBattle.
        /// </summary>
        [Space(10)]
        public GameObject WallGroundLeftPrefab;
        public GameObject WallGroundUpPrefab;
        public GameObject WallGroundRightPrefab;
        public GameObject WallGroundDownPrefab;

        /// <summary>
        /// Filler shown when nothing around this segment needs a wall piece. Its instance is kept
        /// in _nearbyBuildingNone.
        /// </summary>
        [Space(10)]
        public GameObject AirPrefab;

        /// <summary>
        /// Pooled effect placed at each visible piece that DestroyInExplosion removes.
        /// </summary>
        [Space(10)]
        public GameObject ExplosionPrefab;

        /// <summary>
        /// Live instances of the prefabs above, or null. ChangePrefabVisible creates and destroys
        /// them through ref, while other methods only hide or show them.
        /// </summary>
        private GameObject _nearbyBuildingNone;
        private GameObject _islandToLeft;
        private GameObject _islandToUp;
        private GameObject _islandToRight;
        private GameObject _islandToDown;

        public bool NeedDestroyContainer => false;

        /// <summary>
        /// Inputs of the last layout UpdateEnvironment built. The next call compares against them
        /// so that an unchanged position and bit set skips the neighbour lookups and child updates.
        /// </summary>
        private BitGrid.Side _lastWw, _lastBb;
        private BitGrid.Side _lastSs;
        private FVector _lastPos;
        /// <summary>
        /// _death makes DoDeath run once. _warStarted is set by PrepareForBattle or SetRuined and
        /// stops UpdateEnvironment from changing the layout.
        /// </summary>
        private bool _death;
        private bool _warStarted;

        /// <summary>
        /// Only assigning true does anything. Writing false never clears _death, so this setter
        /// cannot bring a dead wall back.
        /// </summary>
        public bool Death {
            get { return _death; }
            set {
                if (value) {
                    DoDeath();
                }
            }
        }

        /// <summary>
        /// A null controller or a started battle leaves every child as it is. Otherwise the black,
        /// white and small-island bits for the building's position are mapped to a layout: islands
        /// per small-island bit, at most one left wall piece and one bottom wall piece, and the air
        /// filler when nothing around needs a wall.
        /// </summary>
        public void UpdateEnvironment(ICityObject building, NeighborsController2 controller = null) {
            if (_warStarted || controller == null) {
                return;
            }

            var gp = building.Position;
            BitGrid.Side blackBit, whiteBit;
            BitGrid.Side smallIslandBit;
            controller.GetWallData(gp, out blackBit, out whiteBit, out smallIslandBit);

            if (_lastPos == gp && _lastWw == whiteBit && _lastBb == blackBit && _lastSs == smallIslandBit) {
                return;
            }

            _lastPos = gp;
            _lastWw = whiteBit;
            _lastBb = blackBit;
            _lastSs = smallIslandBit;

            // A layout is built only when both black and white bits are present. If either is
            // None, the else branch shows only the air filler and hides the rest.
            if (blackBit != BitGrid.Side.None && whiteBit != BitGrid.Side.None) {
                //small island
                ChangePrefabVisible(
                    ref _islandToLeft, (smallIslandBit & BitGrid.Side.Left) != 0,
                    WallGroundLeftPrefab);
                ChangePrefabVisible(
                    ref _islandToDown, (smallIslandBit & BitGrid.Side.Down) != 0,
                    WallGroundDownPrefab);
                ChangePrefabVisible(
                    ref _islandToUp, (smallIslandBit & BitGrid.Side.Up) != 0,
                    WallGroundUpPrefab);
                ChangePrefabVisible(
                    ref _islandToRight, (smallIslandBit & BitGrid.Side.Right) != 0,
                    WallGroundRightPrefab);

                //==========================
                var needWallLeftForBuildingUp = false;
                var needWallLeftForBuildingDown = false;
                var needWallBottomForBuildingLeft = false;
                var needWallBottomForBuildingRight = false;

                // A white left side needs one vertical piece. It points up or down depending on
                // where the black cells lie, where a small island lies, or which neighbour has an
                // island reaching this way.
                if ((whiteBit & BitGrid.Side.Left) != 0) {
                    needWallLeftForBuildingUp =
                        (smallIslandBit & BitGrid.Side.Up) != 0 ||
                        (blackBit & BitGrid.Side.Up) != 0 ||
                        (blackBit & BitGrid.Side.LeftUp) != 0 ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Up, BitGrid.Side.Left) ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.LeftUp, BitGrid.Side.Right);
                    needWallLeftForBuildingDown =
                        (smallIslandBit & BitGrid.Side.Down) != 0 ||
                        (smallIslandBit & BitGrid.Side.Left) != 0 ||
                        (blackBit & BitGrid.Side.Down) != 0 ||
                        (blackBit & BitGrid.Side.LeftDown) != 0 ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Left, BitGrid.Side.Right);
                    //goes to up place situation
                    if (needWallLeftForBuildingUp && needWallLeftForBuildingDown) {
                        // When both halves are wanted, black below or below-left keeps the down
                        // piece and otherwise the up piece stays, so at most one left piece is
                        // shown. Example: blackBit = Up | LeftDown sets both flags, then LeftDown
                        // clears needWallLeftForBuildingUp.
                        if ((blackBit & BitGrid.Side.Down) != 0 || (blackBit & BitGrid.Side.LeftDown) != 0) {
                            //push down
                            needWallLeftForBuildingUp = false;
                        }
                        else {
                            //push up
                            needWallLeftForBuildingDown = false;
                        }
                    }
                }

                // The same rule applies to a white down side, choosing between the piece toward
                // the left and the piece toward the right.
                if ((whiteBit & BitGrid.Side.Down) != 0) {
                    needWallBottomForBuildingLeft =
                        (smallIslandBit & BitGrid.Side.Left) != 0 ||
                        (smallIslandBit & BitGrid.Side.Down) != 0 ||
                        (blackBit & BitGrid.Side.Left) != 0 ||
                        (blackBit & BitGrid.Side.LeftDown) != 0 ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Down, BitGrid.Side.Up);
                    needWallBottomForBuildingRight =
                        (smallIslandBit & BitGrid.Side.Right) != 0 ||
                        (blackBit & BitGrid.Side.Right) != 0 ||
                        (blackBit & BitGrid.Side.RightDown) != 0 ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Right, BitGrid.Side.Down) ||
                        WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.RightDown, BitGrid.Side.Up);
                    //goes to left place situation
                    if (needWallBottomForBuildingLeft && needWallBottomForBuildingRight) {
                        // Black to the right or lower right keeps the right piece, and otherwise
                        // the left one stays. Example: blackBit = Left | Right sets both flags,
                        // and Right clears needWallBottomForBuildingLeft.
                        if ((blackBit & BitGrid.Side.Right) != 0 || (blackBit & BitGrid.Side.RightDown) != 0) {
                            //push left
                            needWallBottomForBuildingLeft = false;
                        }
                        else {
                            //push right
                            needWallBottomForBuildingRight = false;
                        }
                    }
                }

                ChangeVisible(WallLeftForBuildingUp, needWallLeftForBuildingUp);
                ChangeVisible(WallLeftForBuildingDown, needWallLeftForBuildingDown);
                ChangeVisible(WallBottomForBuildingLeft, needWallBottomForBuildingLeft);
                ChangeVisible(WallBottomForBuildingRight, needWallBottomForBuildingRight);
                // The filler exists only when no wall piece is shown, none of the eight direct
                // neighbour bits is black, the right neighbour has no island toward up or down,
                // and the upper neighbour has none toward left or right. Any one of these destroys
                // it.
                ChangePrefabVisible(ref _nearbyBuildingNone,
                    !(needWallLeftForBuildingUp ||
                      needWallLeftForBuildingDown ||
                      needWallBottomForBuildingLeft ||
                      needWallBottomForBuildingRight ||
                      (blackBit & (BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Up | BitGrid.Side.Down |
                                          BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightUp |
                                          BitGrid.Side.RightDown)) != 0 ||
                      WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Right,
                          BitGrid.Side.Up | BitGrid.Side.Down) ||
                      WallUtils.NeighbourWallHasIsland(controller, gp, BitGrid.Side.Up, BitGrid.Side.Left | BitGrid.Side.Right)),
                    AirPrefab);
                //==========================
            }
            else {
                // Without a layout the islands are only hidden, not destroyed, so a later layout
                // reactivates the same instances through ChangePrefabVisible.
                ChangePrefabVisible(ref _nearbyBuildingNone, true, AirPrefab);
                ChangeVisible(WallLeftForBuildingUp, false);
                ChangeVisible(WallLeftForBuildingDown, false);
                ChangeVisible(WallBottomForBuildingLeft, false);
                ChangeVisible(WallBottomForBuildingRight, false);
                ChangeVisible(_islandToLeft, false);
                ChangeVisible(_islandToUp, false);
                ChangeVisible(_islandToRight, false);
                ChangeVisible(_islandToDown, false);
            }
        }

        /// <summary>
        /// This flag is static, so the damaged-material warm-up runs once for all WallJoiner
        /// instances, not once per segment.
        /// </summary>
        private static bool _wallIslandDestroyedPrepared;

        /// <summary>
        /// Freezes the layout and readies an explosion pool outside the home scene. It also
        /// deactivates the GameObject of the first Collider found in children and warms up the
        /// damaged island material once.
        /// </summary>
        public void PrepareForBattle() {
            _warStarted = true;
            if (ExplosionPrefab != null && Share.Pools != null && Share.Pools.BattlePool != null &&
                Share.Scenes.TopScene != Share.PrimaryScenes.HomeScene) {
                Share.Pools.BattlePool.CreatePool(ExplosionPrefab, 4, null);
            }

            var co = GetComponentInChildren<Collider>();
            if (co != null) {
                // ReSharper disable once PossibleNullReferenceException
                co.gameObject.SetActive(false);
            }

            // The flag is set before the component lookup, so a prefab without WallIslandDamaged
            // logs one warning and is never retried.
            if (!_wallIslandDestroyedPrepared && WallGroundLeftPrefab != null) {
                _wallIslandDestroyedPrepared = true;
                var isd = WallGroundLeftPrefab.GetComponent<WallIslandDamaged>();
                if (isd != null) {
                    MaterialWarmUp.AddMaterial(isd.DamagedMaterial);
                }
                else {
                    Debug.LogWarning("Undefined WallIslandDamaged at " + WallGroundLeftPrefab);
                }
            }
        }

        public void SetDestroyedPercent(int percent) {
        }

        /// <summary>
        /// The Left and Down tests compare for equality, so they fire only when side is exactly
        /// that value. The later tests are mask tests on the sides whose names end in 1, where
        /// several bits may arrive at once.
        /// </summary>
        public void NeighborDropDown(BitGrid.Side side, bool skipAnimation) {
            if (side == BitGrid.Side.Left) {
                ChangeVisible(WallLeftForBuildingUp, false);
                ChangeVisible(WallLeftForBuildingDown, false);
                //falling
                FallDown(_islandToUp, skipAnimation);
                FallDown(_islandToDown, skipAnimation);
            }

            if (side == BitGrid.Side.Down) {
                ChangeVisible(WallBottomForBuildingLeft, false);
                ChangeVisible(WallBottomForBuildingRight, false);
                //fall
                FallDown(_islandToLeft, skipAnimation);
                FallDown(_islandToRight, skipAnimation);
            }

            // Only islands that are still active turn damaged. Ones already dropped with
            // skipAnimation were deactivated, and ChangeToDamaged ignores them.
            if (_islandToDown != null &&
                (side & (BitGrid.Side.Down1 | BitGrid.Side.LeftDown1 |
                                BitGrid.Side.LeftDownDown1 | BitGrid.Side.RightDownDown1)) != 0) {
                ChangeToDamaged(_islandToDown, skipAnimation);
            }

            if (_islandToRight != null &&
                (side & (BitGrid.Side.Right1 | BitGrid.Side.RightRightUp1 |
                                BitGrid.Side.RightDown1 | BitGrid.Side.RightRightDown1)) !=
                0) {
                ChangeToDamaged(_islandToRight, skipAnimation);
            }

            if (_islandToUp != null &&
                (side & (BitGrid.Side.Up1 | BitGrid.Side.LeftUp1 |
                                BitGrid.Side.LeftUpUp1 | BitGrid.Side.RightUpUp1)) != 0) {
                ChangeToDamaged(_islandToUp, skipAnimation);
            }

            if (_islandToLeft != null &&
                (side & (BitGrid.Side.Left1 | BitGrid.Side.LeftLeftUp1 |
                                BitGrid.Side.LeftDown1 | BitGrid.Side.LeftLeftDown1)) != 0) {
                ChangeToDamaged(_islandToLeft, skipAnimation);
            }
        }

        /// <summary>
        /// Sets a fixed layout without the controller: the air filler is destroyed, left uses only
        /// the up piece, down uses only the right piece, and all islands are hidden.
        /// </summary>
        public void SetWalls(bool left, bool down) {
            ChangePrefabVisible(ref _nearbyBuildingNone, false, AirPrefab);
            ChangeVisible(WallLeftForBuildingUp, left);
            ChangeVisible(WallLeftForBuildingDown, false);
            ChangeVisible(WallBottomForBuildingLeft, false);
            ChangeVisible(WallBottomForBuildingRight, down);
            ChangeVisible(_islandToLeft, false);
            ChangeVisible(_islandToUp, false);
            ChangeVisible(_islandToRight, false);
            ChangeVisible(_islandToDown, false);
        }

        /// <summary>
        /// Also sets _warStarted, so UpdateEnvironment leaves the hidden segment alone afterwards.
        /// </summary>
        public void SetRuined(bool ruined) {
            _warStarted = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Only active islands switch to the damaged look. A missing WallIslandDamaged is logged
        /// with the island as the context object.
        /// </summary>
        private void ChangeToDamaged(GameObject island, bool skipAnimation) {
            if (island != null && island.activeSelf) {
                var isd = island.GetComponent<WallIslandDamaged>();
                if (isd != null) {
                    isd.SetAsDamaged(skipAnimation);
                }
                else {
                    Debug.LogError("Island " + island + " has not WallIslandDamaged", island);
                }
            }
        }

        /// <summary>
        /// The _death guard makes repeated true assignments do nothing. The filler is hidden, the
        /// body and wall pieces explode, and the islands fall with animation because skipAnimation
        /// is false.
        /// </summary>
        private void DoDeath() {
            if (_death) {
                return;
            }
            _death = true;
            ChangeVisible(_nearbyBuildingNone, false);
            DestroyInExplosion(BaseBody);
            DestroyInExplosion(WallLeftForBuildingUp);
            DestroyInExplosion(WallLeftForBuildingDown);
            DestroyInExplosion(WallBottomForBuildingLeft);
            DestroyInExplosion(WallBottomForBuildingRight);
            FallDown(_islandToLeft, false);
            FallDown(_islandToUp, false);
            FallDown(_islandToRight, false);
            FallDown(_islandToDown, false);
        }

        /// <summary>
        /// Tolerates null, so unset inspector fields and islands never created are skipped.
        /// </summary>
        private void ChangeVisible(GameObject obj, bool enable) {
            if (obj != null) {
                obj.SetActive(enable);
            }
        }

        /// <summary>
        /// When enable is true, this creates an instance under this transform if none exists, or
        /// reactivates a hidden one. When false, it destroys the instance and nulls the caller's
        /// field through ref, so the next enable instantiates afresh. A null prefab only logs an
        /// error and leaves the field null.
        /// </summary>
        private void ChangePrefabVisible(ref GameObject obj, bool enable, GameObject prefab) {
            if (enable) {
                if (obj == null) {
                    if (prefab == null) {
                        Debug.LogError("Undefined prefab at "+gameObject, gameObject);
                    }
                    else {
                        obj = Instantiate(prefab);
                        // SetParent with worldPositionStays false attaches the clone in local
                        // space, and localPosition then pins it to the segment's origin.
                        obj.transform.SetParent(transform, false);
                        obj.transform.localPosition = Vector3.zero;
                    }
                }
                else if(!obj.activeSelf){
                    obj.SetActive(true);
                }
            }
            else if (obj != null) {
                // Unity defers Destroy to the end of the frame, but the field is cleared at once
                // so later calls treat the instance as absent.
                Destroy(obj);
                obj = null;
            }
        }

        /// <summary>
        /// Missing or inactive pieces are skipped, so a piece never shown makes no explosion. The
        /// piece is deactivated rather than destroyed, and a pooled explosion is placed at its
        /// world position when the battle pool exists.
        /// </summary>
        private void DestroyInExplosion(GameObject obj) {
            if (obj == null || !obj.activeSelf) {
                return;
            }
            obj.SetActive(false);
            if (ExplosionPrefab != null && Share.Pools != null && Share.Pools.BattlePool != null) {
                var origin = Share.Pools.BattlePool.GetFromPool(ExplosionPrefab, 8);
                origin.transform.position = obj.transform.position;
            }
        }

        /// <summary>
        /// With skipAnimation the piece is hidden at once; otherwise it is handed to FallPieces
        /// together with this component.
        /// </summary>
        private void FallDown(GameObject obj, bool skipAnimation) {
            if (skipAnimation) {
                ChangeVisible(obj, false);
            } else {
                BelriNex.Unity.Game.Islands.FallPieces.DoFallPiece(this, obj, null);
            }
        }
    }

    /// <summary>
    /// Holds stateless bit helpers plus a spiral search. The search keeps its scratch lists and
    /// sort key in static fields shared by every call.
    /// </summary>
    public static class WallUtils {
        /// <summary>
        /// Derives small-island bits from the black (bb) and white (ww) side sets. A white left
        /// side can yield Down and Up, and a white down side can yield Right and Left. Each
        /// direction needs its two near cells not both black, plus one of four patterns on farther
        /// cells. Example: ww = Left and bb = Down1 give Down, since Down is not black and Down1
        /// is.
        /// </summary>
        public static BitGrid.Side CalcSmallIslands(BitGrid.Side bb, BitGrid.Side ww) {
            var result = BitGrid.Side.None;
            if ((ww & BitGrid.Side.Left) != 0) {
                if ((bb & BitGrid.Side.Down) == 0 || (bb & BitGrid.Side.LeftDown) == 0) {
                    if (((bb & BitGrid.Side.Down1) != 0 && (bb & BitGrid.Side.Down) == 0) ||
                        ((bb & BitGrid.Side.LeftDownDown1) != 0 && (bb & BitGrid.Side.LeftDown) == 0) ||
                        ((bb & BitGrid.Side.RightDownDown1) != 0 && (bb & BitGrid.Side.Down) == 0 && (bb & BitGrid.Side.RightDown) == 0 && (ww & BitGrid.Side.LeftDown) != 0 &&
                         (ww & BitGrid.Side.LeftDownDown1) != 0 && (ww & BitGrid.Side.Right) == 0) ||
                        ((bb & BitGrid.Side.LeftDown1) != 0 && (bb & BitGrid.Side.LeftDown) == 0 && (bb & BitGrid.Side.LeftLeftDown1) == 0 && (ww & BitGrid.Side.Down) != 0 &&
                         (ww & BitGrid.Side.Down1) != 0)) {
                        result |= BitGrid.Side.Down;
                    }
                }
                if ((bb & BitGrid.Side.Up) == 0 || (bb & BitGrid.Side.LeftUp) == 0) {
                    if (((bb & BitGrid.Side.Up1) != 0 && (bb & BitGrid.Side.Up) == 0) ||
                        ((bb & BitGrid.Side.LeftUpUp1) != 0 && (bb & BitGrid.Side.LeftUp) == 0) ||
                        ((bb & BitGrid.Side.RightUpUp1) != 0 && (bb & BitGrid.Side.Up) == 0 && (bb & BitGrid.Side.RightUp) == 0 && (ww & BitGrid.Side.LeftUpUp1) != 0 &&
                         (ww & BitGrid.Side.LeftUp) != 0) ||
                        ((bb & BitGrid.Side.LeftUp1) != 0 && (bb & BitGrid.Side.LeftUp) == 0 && (bb & BitGrid.Side.LeftLeftUp1) == 0 && (ww & BitGrid.Side.Up) != 0 &&
                         (ww & BitGrid.Side.Up1) != 0)) {
                        result |= BitGrid.Side.Up;
                    }
                }
            }
            if ((ww & BitGrid.Side.Down) != 0) {
                if ((bb & BitGrid.Side.Right) == 0 || (bb & BitGrid.Side.RightDown) == 0) {
                    if (((bb & BitGrid.Side.Right1) != 0 && (bb & BitGrid.Side.Right) == 0) ||
                        ((bb & BitGrid.Side.RightRightDown1) != 0 && (bb & BitGrid.Side.RightDown) == 0) ||
                        ((bb & BitGrid.Side.RightRightUp1) != 0 && (bb & BitGrid.Side.Right) == 0 && (bb & BitGrid.Side.RightUp) == 0 && (ww & BitGrid.Side.RightDown) != 0 &&
                         (ww & BitGrid.Side.RightRightDown1) != 0) ||
                        ((bb & BitGrid.Side.RightDown1) != 0 && (bb & BitGrid.Side.RightDown) == 0 && (bb & BitGrid.Side.RightDownDown1) == 0 && (ww & BitGrid.Side.Right) != 0 &&
                         (ww & BitGrid.Side.Right1) != 0)) {
                        result |= BitGrid.Side.Right;
                    }
                }
                if ((bb & BitGrid.Side.LeftDown) == 0 || (bb & BitGrid.Side.Left) == 0) {
                    if (((bb & BitGrid.Side.Left1) != 0 && (bb & BitGrid.Side.Left) == 0) ||
                        ((bb & BitGrid.Side.LeftLeftDown1) != 0 && (bb & BitGrid.Side.LeftDown) == 0) ||
                        ((bb & BitGrid.Side.LeftLeftUp1) != 0 && (bb & BitGrid.Side.LeftUp) == 0 && (bb & BitGrid.Side.Left) == 0 && (ww & BitGrid.Side.LeftDown) != 0 &&
                         (ww & BitGrid.Side.LeftLeftDown1) != 0) ||
                        ((bb & BitGrid.Side.LeftDown1) != 0 && (bb & BitGrid.Side.LeftDown) == 0 && (bb & BitGrid.Side.LeftDownDown1) == 0 && (ww & BitGrid.Side.Left) != 0 &&
                         (ww & BitGrid.Side.Left1) != 0)) {
                        result |= BitGrid.Side.Left;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the wall data of the adjacent cell in direction wallAt and reports whether its
        /// small-island bits share any bit with hasIslandTo. Only the third out value is used.
        /// wallAt must be a value MoveTo handles.
        /// </summary>
        public static bool NeighbourWallHasIsland(NeighborsController2 controller, FVector myPosition,
            BitGrid.Side wallAt, BitGrid.Side hasIslandTo) {
            BitGrid.Side bb, ww, ss;
            controller.GetWallData(MoveTo(wallAt, myPosition), out ww, out bb, out ss);
            return (ss & hasIslandTo) != 0;
        }

        /// <summary>
        /// Scratch lists cleared and refilled by each FindGoodPlaceForNextWall call. GoogPos1
        /// collects preferred cells and GoogPos2 collects fallback cells.
        /// </summary>
        private static readonly System.Collections.Generic.List<Vector> GoogPos1 =
            new System.Collections.Generic.List<Vector>(8);

        private static readonly System.Collections.Generic.List<Vector> GoogPos2 =
            new System.Collections.Generic.List<Vector>(8);

        /// <summary>
        /// Walks a square spiral outward from startSearch and collects cells whose grid value is 4
        /// and whose corner bits are not None. A cell goes to GoogPos2 if it has no bit among the
        /// eight directions, or has both Left and Right, or both Up and Down; other cells go to
        /// GoogPos1. GoogPos1 wins if it is non-empty, and the result is its entry nearest
        /// nearestPos, or nearest startSearch when nearestPos is null. The method returns null if
        /// nothing is found in 931 steps.
        /// </summary>
        public static Vector? FindGoodPlaceForNextWall(GridForRects grid, Vector startSearch, Vector? nearestPos = null) {
            GoogPos1.Clear();
            GoogPos2.Clear();
            // sRad is the ring radius the walk must reach before it may stop with preferred cells.
            // It is the ceiling of the square root of the offset's SMagnitude, and at least 1.
            // Example: SMagnitude 10 gives about 3.16 and sRad 4.
            var sRad = nearestPos.HasValue
                ? Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt((nearestPos.Value - startSearch).SMagnitude)))
                : 1;

            var x = startSearch.X;
            var y = startSearch.Y;
            var dx = 0;
            var dy = 0;
            var stepX = 0;
            var stepY = -1;

            // Offsets trace rings. From (0,0) the walk visits (1,0), (1,1), (0,1), (-1,1), (-1,0),
            // (-1,-1), (0,-1), (1,-1), then steps out to (2,-1) to start the next ring.
            for (var i = 0; i < 931; i++) {
                if (grid[x + dx, y + dy] == 4) {
                    var side = grid.GetCorner24TypeFast(x + dx, y + dy, 24);
                    if (side != BitGrid.Side.None) {
                        if ((side & (BitGrid.Side.Left | BitGrid.Side.Right | BitGrid.Side.Up | BitGrid.Side.Down |
                                     BitGrid.Side.LeftUp | BitGrid.Side.LeftDown | BitGrid.Side.RightUp |
                                     BitGrid.Side.RightDown)) == 0 ||
                            (side & (BitGrid.Side.Left | BitGrid.Side.Right)) == (BitGrid.Side.Left | BitGrid.Side.Right) ||
                            (side & (BitGrid.Side.Up | BitGrid.Side.Down)) == (BitGrid.Side.Up | BitGrid.Side.Down)) {
                            GoogPos2.Add(new Vector(x + dx, y + dy));
                        }
                        else {
                            GoogPos1.Add(new Vector(x + dx, y + dy));
                        }
                    }
                }
                // Stopping is checked only where dx == dy. With preferred cells the walk stops at
                // the corner (-r,-r) of a ring with r at least sRad; with only fallback cells it
                // stops there after step 273. Example: with sRad 1 and a preferred cell found, the
                // walk ends at (-1,-1) on step 6, before (0,-1) and (1,-1) are examined.
                if (dx == dy && (dx <= -sRad && GoogPos1.Count > 0 || (i > 273 && GoogPos2.Count > 0))) {
                    break;
                }
                // Rotates the step by a quarter turn, (stepX, stepY) to (-stepY, stepX), at the
                // ring corners. The corners are the diagonal, the anti-diagonal for negative dx,
                // and dx + dy == 1 for positive dx, which moves the walk out one ring.
                if ((dx == dy) || ((dx < 0) && (dx == -dy)) || ((dx > 0) && (dx == 1 - dy))) {
                    var t = stepX;
                    stepX = -stepY;
                    stepY = t;
                }
                dx += stepX;
                dy += stepY;
            }

            // SortNearPos reads the target from this static field, so the field must be set before
            // Sort runs.
            _sortPos = !nearestPos.HasValue ? startSearch : nearestPos.Value;
            var rs = GoogPos1.Count > 0 ? GoogPos1 : GoogPos2;
            // The delegate is cached so the method-group conversion does not allocate on every
            // search.
            if (_sortComparison == null) {
                _sortComparison = SortNearPos;
            }
            rs.Sort(_sortComparison);
            return rs.Count > 0 ? (Vector?) rs[0] : null;
        }

        private static Vector _sortPos;
        private static Comparison<Vector> _sortComparison;

        /// <summary>
        /// Orders cells by the SMagnitude of their offset from _sortPos, smaller first. The int
        /// difference gives the comparison's sign.
        /// </summary>
        private static int SortNearPos(Vector x, Vector y) {
            return (_sortPos - x).SMagnitude - (_sortPos - y).SMagnitude;
        }

        /// <summary>
        /// Shifts pos one unit toward side, with Up as +Y and Down as -Y. None returns pos
        /// unchanged, and any other value, such as combined bits or a side ending in 1, throws.
        /// </summary>
        private static FVector MoveTo(BitGrid.Side side, FVector pos) {
            var one = (FInt) 1;
            switch (side) {
                case BitGrid.Side.None:
                    break;
                case BitGrid.Side.Left:
                    pos.X -= one;
                    break;
                case BitGrid.Side.Right:
                    pos.X += one;
                    break;
                case BitGrid.Side.Up:
                    pos.Y += one;
                    break;
                case BitGrid.Side.Down:
                    pos.Y -= one;
                    break;
                case BitGrid.Side.LeftUp:
                    pos.X -= one;
                    pos.Y += one;
                    break;
                case BitGrid.Side.LeftDown:
                    pos.X -= one;
                    pos.Y -= one;
                    break;
                case BitGrid.Side.RightUp:
                    pos.X += one;
                    pos.Y += one;
                    break;
                case BitGrid.Side.RightDown:
                    pos.X += one;
                    pos.Y -= one;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("side", side, null);
            }
            return pos;
        }
    }
}
