/*
 * A projectile that the firing code sets up through its public fields. On its explode tick, or
 * when Explode is called directly, it either deals splash damage through the battle to the targets
 * it is given or hits its single target with the damage callback.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	public class Bullet : BattleObject
	{
		public LiveBattleObject ShooterUnit;
		public ShooterDescription ShooterDesc;
		public LiveBattleObject Target;
		public FVector TargetPos;
		public Func<IEnumerable<BattleObject>> Targets;
		public Shooter Shooter;
		public Func<LiveBattleObject, Shooter, int> CalcDamage;
		public int ExplodeTick=-1;

		public Bullet()
		{
		}

		private bool _alive = true;
		public override bool Alive
		{
			get { return _alive; }
		}

		public override FSize Size { get { return new FSize(0, 0, true); } }
		public override BattleSide Side { get { return BattleSide.None; } }
		public override BattleObjectType Type { get { return BattleObjectType.Bullet; } }

		public void Explode()
		{
			// Units move, so a unit target is hit at its current position. Any other target is hit
			// at the stored TargetPos.
			Explode(Target != null && (Target.Type == BattleObjectType.DefenderUnit || Target.Type == BattleObjectType.AttackerUnit) ? Target.Position : TargetPos);
		}

		public override bool Ticking { get { return true; } }
		public override void Tick(int tick)
		{
			// An ExplodeTick of 0 or below never fires from Tick.
			if (tick >= ExplodeTick && ExplodeTick>0)
				Explode();
		}

		private void Explode(FVector pos)
		{
			// Only a bullet with a scheduled tick (0 or more) is removed and marked dead. Setting
			// ExplodeTick to 0 afterwards stops Tick from firing it again.
			if (ExplodeTick >= 0)
			{
				Battle.Objs.Remove(this);
				_alive = false;
			}
			ExplodeTick = 0;
			if (ShooterDesc.ModelSplashRange > 0 && Battle != null)
			{
				Battle.Explode(ShooterUnit, ShooterDesc, Targets(), pos,
					ShooterDesc.ModelSplashRange, CalcDamage, ShooterDesc.MaxWeight, Shooter,
					ShooterDesc.BulletType == BulletType.TurretMortar);
			}
			else Target.Hit(ShooterUnit, CalcDamage(Target, Shooter));
		}
	}
}
