/*
 * Moves a unit that flies to a target and blows itself up there. MakePath asks the kamikaze
 * navigator for a route, a target id and whether to fly straight, and stores the target's position
 * as the blast point. Move replans when CheckTarget asks for it or when a wall near the blast
 * point has gone. It then steers by waypoints or straight flight and starts the attack once close.
 * When StartAttack drops to zero the unit destroys itself, and its bullet is an explosion at the
 * blast point that hits DamageTargets.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle
{
    using System.Collections.Generic;
    using Config;

    internal class KamikadzeeBehaviour : AttackerBehaviour
    {
        private FVector _targetPos;
        public KamikadzeeBehaviour(BattleUnit unit) : base(unit)
        {
            Unit.WayPoints = new List<FVector>();
            MakePath(true);
        }

        private bool directFly;

        private void MakePath(bool wideSearch)
        {
            int targetId;

            UnitNavigatorKamikadzee navigator = (UnitNavigatorKamikadzee)Unit.Battle.Nav.Navigator(Unit.Description, wideSearch, false);
            // A null navigator leaves the waypoints, the target and the blast point as they were.
            if (navigator == null)
            {
                return;
            }

            // Expected damage is the shooter damage times the primary-target multiplier, truncated
            // to an int. A wide search passes 20 instead of 10.
            navigator.MakeWay(Unit.Position, (int)(ShooterDesc.Damage * Unit.Description.PrimaryTargetDamageMuliplier), wideSearch ? 20 : 10,
                Unit.WayPoints, out targetId, out directFly);
            Unit.CurrentWayPoint = 0;
            // Target id 0 means no target was found; the old target and _targetPos stay as they
            // were.
            if (targetId == 0)
            {
                return;
            }

            var target = Unit.Battle.Objs.Find(targetId);
            // Only route following needs a Destpoint, which is taken from GetOrLast(1) on the
            // waypoints.
            if (!directFly)
            {
                Destpoint = Unit.WayPoints.GetOrLast(1);
            }

            SetTarget(target);

            // _targetPos changes only when the target object is found, so otherwise BlastPos keeps
            // the earlier point.
            if (target != null)
            {
                _targetPos = target.Position;
            }
        }

        public override IEnumerable<BattleObject> DamageTargets()
        {
            if (Unit.Side != BattleSide.Attacker)
            {
                return base.DamageTargets();
            }

            var damageBits = ShooterDesc.DamageBits;

            var result = new List<BattleObject>();
            Unit.Battle.Objs.AppendDefenderUnits(result, damageBits);
            // On the attacker side, objects within splash range of the blast point are added to
            // the matching defender units. A new list is built on every call.
            Unit.Battle.Nav.Navigator(Unit.Description, true, true).AppendNear(result, BlastPos(), ShooterDesc.ModelSplashRange);
            return result;
        }

        protected override void Move(int tick)
        {
            if (StartAttack > 0)
            {
                AttackTarget(tick);
                if (StartAttack == 0)
                {
                    // Once the attack has finished, the unit hits itself for 1000000.
                    Object.Hit(Unit, 1000000);
                }
                return;
            }

            if (CheckTarget())
            {
                MakePath(false);
                return;
            }

            // Обработать исчезнувшие стены:
            if (Object.Battle.Objs.RemovedWallNear(BlastPos()))
            {
                MakePath(false);
            }


            if (Target == null)
            {
                if (directFly)
                {
                    ApproachTargetAroundBuildings(_targetPos, 0);
                }
                else
                {
                    MoveByWay(tick, false);
                }
                return;
            }

            // Being close enough means being within the unit's shoot-from range plus 128 raw units
            // of the blast point.
            if ((Unit.Position - _targetPos).Magnitude256Bad() < ModelBattleUtils.UnitShootFromRange(Unit.Battle, Unit.Description).RawValue + 128)
            {
                InAttackPoint(tick);
                return;
            }

            if (directFly)
            {
                ApproachTargetAroundBuildings(_targetPos, 0);
            }
            else
            {
                MoveByWay(tick, true);
            }
        }

        protected FVector BlastPos()
        {
            // A zero _targetPos means no target position has been recorded yet, so the blast
            // happens where the unit stands.
            return _targetPos.IsZero() ? Unit.Position : _targetPos;
        }

        protected override Bullet MakeBullet(LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
        {
            var blastPos = BlastPos();
            // The passed target is replaced by an Explosion at the blast point. Damage and victims
            // come from delegates to this behaviour's CalcDamage and DamageTargets.
            return new Bullet
            {
                Battle = Object.Battle,
                ShooterUnit = Object,
                ShooterDesc = shooterDesc,
                CalcDamage = CalcDamage,
                Position = Object.Position,
                Targets = DamageTargets,
                Shooter = shooter,
                Target = new Explosion(Object.Battle, blastPos, shooterDesc.ModelSplashRange, shooterDesc.BulletType),
                TargetPos = blastPos
            };
        }
    }
}
