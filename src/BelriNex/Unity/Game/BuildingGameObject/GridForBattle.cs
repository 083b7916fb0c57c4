/*
 * Fills the bit grid from a battle's objects. The constructor points the base class's enumerables
 * at three lazy iterators over the battle, and setting Battle redraws the whole grid. The
 * iterators run again on each Recreate, so they read the battle as it is at that moment. No trap
 * points, moving buildings or moving walls are supplied, so those layers stay empty.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class GridForBattle : GridForRects {
        private Battle _battle;


        public GridForBattle(FSize baseSize, int borderSize = 0) : base(baseSize, borderSize) {
            BuildingRects = BuildingRectsFromBattle;
            WallsPoints = WallRectsFromBattle;
            TrapPoints = null;
            ObstacleRects = ObstacleRectsFromBattle;
        }

        public Battle Battle {
            get {
                return _battle;
            }
            set {
                // Recreate(true) raises OnUpdate even when the grid comes out the same. The
                // iterators read _battle.Objs without a null check, so a Battle must be set before
                // any redraw.
                _battle = value;
                Recreate(true);
            }
        }

        private IEnumerable<FRect> BuildingRectsFromBattle {
            get {
                foreach (var item in _battle.Objs.Objs) {
                    for (int i = 0; i < item.Count; i++) {
                        var b = item[i] as BattleBuilding;
                        if (b != null) {
                            var type = b.Description.SpecialType;
                            // Traps, walls and tesla turrets are left out of the building mask;
                            // walls come in through WallRectsFromBattle instead.
                            if (type != SpecialBuilding.Trap && type != SpecialBuilding.Wall && type != SpecialBuilding.TurretTesla) {
                                // A level 0 building is drawn only while under construction.
                                if (b.Level != 0 || b.UnderConstruction) {
                                    yield return b.Rect();
                                }
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<FVector> WallRectsFromBattle {
            get {
                foreach (var item in _battle.Objs.Objs) {
                    for (int i = 0; i < item.Count; i++) {
                        var b = item[i] as BattleBuilding;
                        // Walls here are picked by Description.IsWall rather than SpecialType, and
                        // each gives a single point at its position.
                        if (b != null && b.Description.IsWall) {
                            yield return b.Position;
                        }
                    }
                }
            }
        }

        private IEnumerable<FRect> ObstacleRectsFromBattle {
            get {
                foreach (var item in _battle.Objs.Objs) {
                    for (int i = 0; i < item.Count; i++) {
                        var b = item[i] as BattleObstacle;
                        if (b != null) {
                            yield return b.Rect();
                        }
                    }
                }
            }
        }
    }
}
