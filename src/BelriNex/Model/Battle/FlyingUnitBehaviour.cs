/*
 * Moves and targets ranged flying units, with extra rules for healers, dragons and baby dragons.
 * Move goes through the push, the target check, retargeting and an optional baby dragon rage
 * check. It then either uses the shared unit chase or flies to the closest point of a building and
 * shoots from there. Healers aim only at damaged units other than themselves through the overrides
 * at the bottom, and baby dragon rage doubles the value CalcDamage returns.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using System.Collections.Generic;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;

    #endregion

    internal class FlyingUnitBehaviour : FlyingUnitBehaviourBase
    {
        #region Fields

        /// <summary>
        /// Square of the attack range plus a random 0..199 raw offset, picked once per unit so that
        /// units of one type stop at slightly different distances. It is squared so it can be
        /// compared with SMagnitude256.
        /// </summary>
        private readonly int _randomizedSRange;

        private bool _babyDragonRage;

        /// <summary>
        /// Starts well below zero so that the first rage check runs on the first qualifying tick.
        /// </summary>
        private int _lastBabyDragonEffectCheck = -100;

        #endregion

        #region Constructors and Destructors

        public FlyingUnitBehaviour(BattleUnit unit) : base(unit)
        {
            int randomFrom = RandomUtils.Next(unit.Battle.Random, 0, 200);
            _randomizedSRange = ModelBattleUtils.UnitAttackRange(Unit.Battle, Unit.Description).RawValue + randomFrom;
            _randomizedSRange *= _randomizedSRange;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void Move(int tick)
        {
            if (PushedMove())
            {
                return;
            }
            if (CheckTarget())
            {
                // Unlike other flying units, healers are not paralysed after a target check.
                if (!Unit.Description.IsHealer())
                {
                    Paralize = RandomUtils.Next(Unit.Battle.Random, 0, 750);
                }
                return;
            }
            // Dragons hold position for 5 ticks after an attack.
            if (Unit.Description.IsDragon() && tick - LastAttack < 5)
            {
                return;
            }
            if (Target == null || Unit.Battle.Nav.Mod != NavMod || InvalidTarget)
            {
                SetTarget(PickupTarget(false));
                InvalidTarget = false;
            }
            // Checked at most once every 21 ticks. Rage is on when no air attackers are near, and
            // the effect changes only when the state flips.
            if (Unit.Description.IsBabyDragon() && Target != null && tick - _lastBabyDragonEffectCheck > 20)
            {
                _lastBabyDragonEffectCheck = tick;                
                var oldv = _babyDragonRage;
                _babyDragonRage = !Unit.Battle.Objs.HasAirAttackersNear(Unit);
                if (oldv != _babyDragonRage)
                {
                    Unit.ChangeEffect(_babyDragonRage ? BattleModelEffects.BabyDragonRage : BattleModelEffects.Normal);
                }
            }
            var unit = Target as BattleUnit;
            if (unit != null)
            {
                UnitTargetMove(tick);
            }
            else if (Target != null)
            {
                FVector closest = TargetingBehaviour.GetClosestPoint(Unit.Position, Target, false);
                int distSquared = (Unit.Position - closest).SMagnitude256;
                // Within range the unit stays where it is and attacks; otherwise it flies toward
                // the closest point of the target.
                bool isMove = distSquared > _randomizedSRange;
                FVector point = isMove ? closest : Unit.Position;
                Destpoint = point;
                if (isMove)
                {
                    ApproachTarget(point, 0);
                }
                else
                {
                    InAttackPoint(tick);
                    // A healer that has not started an attack drops its target, so the next Move
                    // picks another one.
                    if (Unit.Description.IsHealer() && StartAttack == 0)
                    {
                        SetTarget(null);
                    }
                }
            }
        }

        protected override int CalcDamage(LiveBattleObject target, Shooter shooter)
        {
            int res = base.CalcDamage(target, shooter);
            if (_babyDragonRage)
            {
                res *= 2;
            }
            return res;
        }

        #region Overrides of AttackerBehaviour

        /// <inheritdoc />
        public override IEnumerable<BattleObject> AimTargets()
        {
            if (Unit.Description.IsHealer())
            {
                TempTargetList.Clear();
                UnitBehaviourUtils.DamageTargetsForHealer(Unit, TempTargetList);
                return TempTargetList;
            }
            return base.AimTargets();
        }

        /// <inheritdoc />
        public override IEnumerable<BattleObject> DamageTargets()
        {
            if (Unit.Description.IsHealer())
            {
                TempTargetList.Clear();
                UnitBehaviourUtils.DamageTargetsForHealer(Unit, TempTargetList);
                return TempTargetList;
            }
            return base.DamageTargets();
        }

        /// <inheritdoc />
        public override bool TargetInRange(LiveBattleObject target)
        {
            // Non-healers accept any target. Healers accept only units other than themselves that
            // are missing hit points, and PickupDistance relies on this to rule targets out.
            return !Unit.Description.IsHealer() || (target != Unit && target.HitPoints < target.MaxHitPoints);
        }

        #endregion

        #endregion
    }
}
