/*
 * Moves ground attackers along paths from the battle's navigation. MakePath asks a navigator for
 * waypoints, the next object to hit and the main object behind it, and sets Target and Destpoint
 * from them. Move rebuilds the path when the target is invalid, when the navigation Mod changes,
 * when a chased unit moves to another map cell, or when a wall target no longer needs breaking.
 * Otherwise it walks the waypoints or attacks. Unit targets are used only while AttackUnits holds
 * and CanAttackUnits agrees.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using System.Collections.Generic;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;
    using pathf;

    #endregion

    internal class GroundUnitBehaviour : AttackerBehaviour
    {
        /// <summary>
        /// Passed by ref to the navigator together with _pathMod; RandomizeLastPoint reads its map
        /// cell.
        /// </summary>
        private FVector _targetZero;
        /// <summary>
        /// Navigation Mod at the time of the last path; a different current Mod makes Move rebuild
        /// the path.
        /// </summary>
        private int _pathMod;
        /// <summary>
        /// The object the path is heading for. If it dies while a wall is the current target, the
        /// path is rebuilt.
        /// </summary>
        private LiveBattleObject _mainTarget;
        /// <summary>
        /// Set when a wall-triggered rebuild fails, so that WallChecks tries again on the next
        /// tick.
        /// </summary>
        private bool _shouldMakePathBecauseOfWallBreak;
        /// <summary>
        /// The target's position when the path was made, compared by map cell to detect a unit
        /// target that has moved.
        /// </summary>
        private FVector _lastPathTargetPosition;

        #region Constructors and Destructors

        public GroundUnitBehaviour(BattleUnit unit) : base(unit)
        {
            Unit.WayPoints = new List<FVector>();
            if (Target == null)
            {
                MakePath(true, true);
            }
        }

        #endregion

        #region Public methods

        public override void SetTarget(LiveBattleObject target)
        {
            base.SetTarget(target);
            if (Target == null)
            {
                _mainTarget = null;
            }
        }

        #endregion

        #region Methods

        private UnitNavigatorBase Navigation(bool useAntiDef)
        {
            if (useAntiDef)
            {
                // When hunting defender units, the melee navigator keyed by this unit's damage
                // bits is used; otherwise the unit's normal navigator.
                return Unit.Battle.Nav.AntiDefendersMeleeNavigator(Unit.LevelDescription.ShooterDesc.DamageBits);
            }
            return Unit.Battle.Nav.Navigator(Unit.Description, false);
        }

        private bool MakePath(bool shortest, bool force)
        {
            if (AttackUnits && !CanAttackUnits())
            {
                AttackUnits = false;
            }
            UnitNavigatorBase navigation = Navigation(AttackUnits);
            if (navigation == null)
            {
                return false;
            }
            int nextObj, mainobj;
            if (
                !navigation.MakePath(Unit.Description.IsMelee(), shortest, Unit.Position, Unit.WayPoints, out nextObj,
                    out mainobj, ref _targetZero, ref _pathMod, force))
            {
                return false;
            }
            // A nextObj of 0 means the path leads to no object, and the target is cleared.
            Unit.CurrentWayPoint = 0;
            if (nextObj != 0)
            {
                // Heads for the waypoint at index 1, or the last one if there are fewer.
                Destpoint = Unit.WayPoints.GetOrLast(1);
                RandomizeLastPoint(navigation);
                var nextTarget = Unit.Battle.Objs.Find(nextObj);
                SetTarget(nextTarget);
            }
            else
            {
                SetTarget(null);
            }
            _lastPathTargetPosition = Target == null ? FVector.Zero : Target.Position;
            _mainTarget = mainobj != 0
                ? Unit.Battle.Objs.Find(mainobj)
                : null;
            return true;
        }

        private void RandomizeLastPoint(UnitNavigatorBase nav)
        {
            // Applies only to ranged units on a nonzero map cell whose path target and last
            // waypoint are both on zero cells. The last waypoint is then moved randomly within 50
            // raw until it lands on a nonzero cell.
            if (!Unit.Description.IsMelee() && nav.Map[Unit.Position] != 0 && nav.Map[_targetZero] == 0)
            {
                FVector lastp = Unit.WayPoints[Unit.WayPoints.Count - 1];
                if (nav.Map[lastp] == 0)
                {
                    do
                    {
                        Unit.WayPoints[Unit.WayPoints.Count - 1] = lastp.Rand(FInt.FromRaw(50), Unit.Battle.Random);
                    } while (nav.Map[Unit.WayPoints[Unit.WayPoints.Count - 1]] != 0);
                }
            }
        }

        /// <inheritdoc />
        protected override void Move(int tick)
        {            
            if(CheckTarget())
            {
                // After a target check the unit waits a random 0..800 and rebuilds its path on a
                // later Move.
                Paralize = RandomUtils.Next(Unit.Battle.Random, 0, 800);
                InvalidTarget = true;
                return;
            }
            if (InvalidTarget)
            {
                if (MakePath(false, false))
                {
                    InvalidTarget = false;
                }
                else
                {
                    // With no path yet, nothing happens this tick and the rebuild is retried next
                    // time.
                    return;
                }
            }
            if (_pathMod != Unit.Battle.Nav.Mod)
            {
                MakePath(false, false);
            }
            if (Target == null)
            {
                InvalidTarget = true;
                return;
            }
            if (WallChecks(tick))
            {
                return;
            }
            var unit = Target as BattleUnit;
            if (unit != null)
            {
                int shotDist256;
                bool approached = false;
                if (UnitTargetFar(out shotDist256))
                {
                    // The path is rebuilt only if the chased unit has left the map cell it was in
                    // when the path was made.
                    if (PFMap.FVector2Local(Target.Position) != PFMap.FVector2Local(_lastPathTargetPosition))
                    {
                        if (!MakePath(true, true))
                        {
                            return;
                        }
                    }
                    if (Target == null)
                    {
                        InvalidTarget = true;
                    }
                    else
                    {
                        MoveByWay(tick, false);
                    }
                    approached = true;
                }
                TryAttackUnit(tick, approached);
                return;
            }
            MoveByWay(tick, true);
        }

        private bool WallChecks(int tick)
        {
            var wall = Target.Type == BattleObjectType.BldWall;
            if (wall && (_shouldMakePathBecauseOfWallBreak ||
                    Object.Battle.Objs.RemovedWallNear(Object.Position) ||
                    ((_mainTarget != null) && !_mainTarget.Alive)))
            {
                var oldTarget = Target;
                // The attack timing is saved so that a rebuild that keeps the same target does not
                // restart the attack.
                int sa = StartAttack;
                int bs = BeltShot;
                if (MakePath(false, false))
                {
                    _shouldMakePathBecauseOfWallBreak = false;
                    if (Target == null)
                    {
                        InvalidTarget = true;
                        return true;
                    }
                    if (oldTarget == Target)
                    {
                        StartAttack = sa;
                        BeltShot = bs;
                    }
                    wall = Target.Type == BattleObjectType.BldWall;
                }
                else
                {
                    // A failed rebuild is retried on every following tick until it succeeds.
                    _shouldMakePathBecauseOfWallBreak = true;
                }
            }
            else
            {
                _shouldMakePathBecauseOfWallBreak = false;
            }
            if (wall)
            {
                // Walls are attacked once the unit is within its shoot-from range plus 128 raw.
                if ((Unit.Position - Target.Position).Magnitude256Bad() <
                    ModelBattleUtils.UnitShootFromRange(Unit.Battle, Unit.Description).RawValue + 128)
                {
                    InAttackPoint(tick);
                    return true;
                }
            }
            return false;
        }

        #endregion

        public void Push(FVector pos, FInt radius)
        {
            // Heavy units ignore pushes. Other units stop for 600 and lose their target, which
            // later leads Move to mark the target invalid and rebuild the path.
            if (Unit.Description.IsHeavy())
            {
                return;
            }
            Paralize = 600;
            SetTarget(null);
        }
    }
}
