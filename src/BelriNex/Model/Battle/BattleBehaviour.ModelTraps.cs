/*
 * Runs a one-shot trap that stays hidden until a unit enters its activation range, winds up a
 * single attack through the shared AttackTarget timing, and destroys itself on the tick after that
 * shot. Tick moves through three states in order: pick a target and start, wind up while Visible,
 * then hit itself. Blocking targets in the battle's object list stops another trap or bullet from
 * claiming the same unit.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
	internal class TrapBehaviour : TargetingBuildingBehaviour // Targeting & attack
	{
		readonly BattleBuilding _building;
		readonly TrapLevel _level;

		/// <summary>
		/// StartAttack is nonzero only between the start of the windup and the shot, so the trap is
		/// revealed only while it winds up.
		/// </summary>
		public bool Visible { get { return StartAttack > 0; } }
		public bool Activated { get { return Visible || _killSelf || !Object.Alive; } }
		bool _killSelf;

		public TrapBehaviour(BattleBuilding building) : base(building, ((TrapLevel)building.LevelDescription).ShooterDesc)
		{
			_building = building;
			_level = (TrapLevel)building.LevelDescription;

			building.AttackBits = _level.ShooterDesc.DamageBits;
		}

		internal override FInt PickupRange()
		{
			return _level.ActivationRange;
		}

		/// <summary>
		/// Blocked units score int.MaxValue, which never beats the starting minimum, so they are
		/// never picked; all others score 0, so the first in-range unit in the aim list wins.
		/// </summary>
		protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
		{
            if (Object.Battle.Objs.IsBlockedTarget(victim))
                return int.MaxValue;
			return 0;
		}

		public override IEnumerable<BattleObject> AimTargets()
		{
			return _aimsHead.GetEnumerator().Cast<BattleObject>();
		}

		public override IEnumerable<BattleObject> DamageTargets()
		{
			return AimTargets();
		}

		public override bool TargetInRange(LiveBattleObject target)
		{
			var sdist = target.Position.SDistanceTo(_building.Position);
			return sdist <= _level.ActivationSRange;
		}

		public override void Tick(int tick)
		{
			// Set on the tick the shot fired, so the 1000-point self-hit lands one tick later.
			if (_killSelf)
			{
				Object.Hit(Object, 1000);
				return;
			}

			if (Visible)
			{
				AttackTarget(tick);
				if (StartAttack == 0)
					_killSelf = true;
				return;
			}

			var target = PickupTarget_Towers();
			if (target != null)
			{
				SetTarget(target);
				Object.Battle.Objs.BlockTarget(target, Object);
				AttackTarget(tick);
			}
		}

		protected override Bullet MakeBullet(LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
		{
			// Non-targeting traps aim at their own position, so a splash trap explodes where it
			// sits.
			var targetPos = shooterDesc.Targeting ? target.Position : Object.Position;
			var bullet = new Bullet();
			bullet.Battle = Object.Battle;
			bullet.ShooterUnit = Object;
			bullet.ShooterDesc = shooterDesc;
			bullet.CalcDamage = CalcDamage;
			bullet.Position = Object.Position;
			bullet.Shooter = shooter;
			bullet.Targets = DamageTargets;

			if (shooterDesc.ModelSplashRange == 0)
				bullet.Target = target;
			else
				bullet.Target = new Explosion(Object.Battle, targetPos, shooterDesc.ModelSplashRange, shooterDesc.BulletType);

			bullet.TargetPos = targetPos;

			Object.Battle.Objs.BlockTarget(target, bullet);
			return bullet;
		}
	}
}
