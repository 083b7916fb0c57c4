/*
 * Holds the logic shared by flying attackers: picking a target at construction and on demand,
 * chasing unit targets, scoring candidates so that units win over buildings, and being pushed.
 * Push adds to a force that PushedMove spends over later ticks. Subclasses call PushedMove first
 * in Move, so a pushed unit does nothing else that tick. SetTarget records the navigation Mod,
 * which lets subclasses retarget when it changes.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using System.Collections.Generic;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;

    #endregion

    internal abstract class FlyingUnitBehaviourBase : AttackerBehaviour
    {
        /// <summary>
        /// Accumulated push force, drained a tenth at a time by PushedMove.
        /// </summary>
        private FVector _pushForce;

        protected int NavMod;
        
        #region Constructors and Destructors

        protected FlyingUnitBehaviourBase(BattleUnit unit) : base(unit)
        {
            SetTarget(PickupTarget(false));
        }

        #endregion

        #region Public methods

        public override void SetTarget(LiveBattleObject target)
        {
            base.SetTarget(target);
            if (target != null)
            {
                Destpoint = target.Position;
                NavMod = Unit.Battle.Nav.Mod;
            }
        }

        #endregion

        #region Methods

        protected void UnitTargetMove(int tick)
        {            
            int shotDist256;
            bool approached = false;
            if (UnitTargetFar(out shotDist256))
            {
                // Stops at three quarters of the shot distance rather than at its edge.
                ApproachTarget(Target.Position, shotDist256*3/4);
                approached = true;
            }
            TryAttackUnit(tick, approached);
            return;
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            if (!TargetInRange(victim))
            {
                // Targets that fail TargetInRange score 32768, far above normal scores.
                return 1 << 15;
            }
            FVector diff = TargetingBehaviour.GetClosestDelta(Object.Position, victim, false);
            int res = UnitBehaviourUtils.RandomizedPickupDistance(diff, Object.Battle, 
                victim.Type == BattleObjectType.DefenderUnit ? 0 : 512);
            if ((victim as BattleUnit) == null)
            {
                // Non-unit targets get 2048 added, so a unit at a similar distance wins.
                res += 2048;
            }
            return res;
        }

        #region Overrides of AttackerBehaviour

        /// <inheritdoc />
        public override IEnumerable<BattleObject> AimTargets()
        {
            TempTargetList.Clear();
            if (AttackUnits)
            {
                UnitBehaviourUtils.TargetUnits(Unit.Description, Unit.Battle, TempTargetList,
                                               o => o.Position.DistanceTo256Bad(Unit.Position) < 1280);
                if (TempTargetList.Count == 0)
                {
                    // Once no units are within 1280, unit targeting stays off and buildings or
                    // units are used from then on.
                    AttackUnits = false;
                }
                else
                {
                    return TempTargetList;
                }
            }
            UnitBehaviourUtils.TargetBuildingsOrUnits(Unit.Description, Unit.Battle, TempTargetList);
            return TempTargetList;
        }

        public void Push(FVector force)
        {
            _pushForce += force;
        }

        public bool PushedMove()
        {
            // A force whose squared magnitude is under 1024 is dropped entirely.
            if (_pushForce.SMagnitude256 < 1024)
            {
                _pushForce = new FVector();
                return false;
            }
            // Each tick moves a tenth of the remaining force, capped at 5/20 of a unit. The moved
            // part is subtracted, so one push plays out over several ticks.
            FInt maxMoveDist = new FInt(5) / 20;
            FVector move = _pushForce / 10;
            if (move.Magnitude256Bad() > maxMoveDist.RawValue)
            {
                move = move.Norm(maxMoveDist);
            }
            _pushForce -= move;
            Object.Position += move;
            return true;
        }

        #endregion

        #endregion
    }
}
