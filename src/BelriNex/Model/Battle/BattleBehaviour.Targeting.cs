/*
 * Supplies target selection and attack timing for battle objects that shoot. A subclass Tick picks
 * a target with PickupTarget or PickupTarget_Towers, stores it through SetTarget, and calls
 * AttackTarget each tick. AttackTarget waits out the cooldown, runs a windup tracked in
 * StartAttack, then Shoot builds a bullet with MakeBullet and either explodes it at once or queues
 * it with an explode tick. Subclasses supply the range test, aim list and pickup score;
 * TargetingBuildingBehaviour keeps the aims in a linked list of registered units.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
	internal abstract class TargetingBehaviour : IBattleBehaviour, ITargetingBehaviour
	{
		public abstract IEnumerable<BattleObject> AimTargets();
		public abstract IEnumerable<BattleObject> DamageTargets();
		public abstract bool TargetInRange(LiveBattleObject target);
		public abstract void Tick(int tick);

		#region Fields / Properties

		protected readonly LiveBattleObject Object;
		protected readonly ShooterDescription ShooterDesc;

		public event Action<int, LiveBattleObject, BulletType> OnPrepareToAttack; // BulletTime, Target, BulletType
		public event Action<LiveBattleObject> OnTargetChanged;

		public LiveBattleObject Target { get; private set; }
		/// <summary>
		/// Starts far in the past so the first cooldown check passes at once.
		/// </summary>
		internal int LastAttack = -10000;
		internal int StartAttack;
		/// <summary>
		/// Position within the current belt; while nonzero, belt cooldown and hit time replace the
		/// normal ones.
		/// </summary>
		internal int BeltShot;

		protected readonly List<BattleObject> TempTargetList = new List<BattleObject>();
		int _lastPickup = -10000;
		FInt _lastNearest;

		#endregion

		public TargetingBehaviour(LiveBattleObject obj, ShooterDescription shooterDesc)
		{
			Object = obj;
			ShooterDesc = shooterDesc;
		}

		#region Target selection

		public virtual void SetTarget(LiveBattleObject target)
		{
			// The event fires before Target is assigned, so handlers reading Target still see the
			// old one.
			if (Target!=target)
			{
				if (OnTargetChanged != null)
					OnTargetChanged(target);
				Target = target;
				TargetChanged();
			}
		}

		protected virtual void TargetChanged()
		{
			// Makes a new target restart the windup and the belt from its first shot.
			StartAttack = 0;
			BeltShot = 0;
		}

		protected void ForceTargetChanged() { if (OnTargetChanged != null) OnTargetChanged(Target); }

		/// <summary>
		/// With colliders, returns the nearest point of the collider closest to from, ties keeping
		/// the earlier collider; otherwise clamps each coordinate of from into the victim's box of
		/// half its width and height.
		/// </summary>
		public static FVector GetClosestPoint(FVector from, BattleObject victim, bool withColliders)
		{
			if (withColliders)
			{
				var building = victim as BattleBuilding;
				if (building != null)
				{
					var colliders = building.Colliders;
					if (!colliders.IsNullOrEmpty())
					{
						FVector closest = default(FVector);
						int minsdist = 10000000;
						for (int i = 0; i < colliders.Length; i++)
						{
							FVector pp = colliders[i].NearestPointTo(from);
							int sdist = pp.SDistanceTo256(from);
							if (sdist < minsdist)
							{
								minsdist = sdist;
								closest = pp;
							}
						}
						return closest;
					}
				}
			}

			var size = victim.Size;
			return new FVector(
				FInt.GetClosest(from.X, victim.Position.X, size.Width / 2),
				FInt.GetClosest(from.Y, victim.Position.Y, size.Height / 2)
			);
		}

		public static FRect GetClosestRect(FVector from, BattleObject victim, bool withColliders)
		{
			if (withColliders)
			{
				var building = victim as BattleBuilding;
				if (building != null)
				{
					var colliders = building.Colliders;
					if (colliders != null && colliders.Length > 0)
					{
						FRect closest = default(FRect);
						int minsdist = 10000000;
						for (int i = 0; i < colliders.Length; i++)
						{
							FVector pp = colliders[i].NearestPointTo(from);
							int sdist = pp.SDistanceTo256(from);
							if (sdist < minsdist)
							{
								minsdist = sdist;
								closest = colliders[i];
							}
						}
						return closest;
                    }
				}
			}

			return FRect.FromCenterAndSize(victim.Position, victim.Size);
		}

		public static FVector GetClosestDelta(FVector from, BattleObject victim, bool withColliders)
		{
			return GetClosestPoint(from, victim, withColliders) - from;
		}

		/// <summary>
		/// Returns true only when it cleared a target that died or left range.
		/// </summary>
		internal bool CheckTarget()
		{
			if (Target != null)
			{
				if (!Target.Alive || !TargetInRange(Target))
				{
					SetTarget(null);
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Attack

		protected virtual int CalcDamage(LiveBattleObject target, Shooter shooter)
		{
			return ShooterDesc.Damage;
		}

		internal virtual void AttackTarget(int tick)
		{
			AttackTarget(ShooterDesc, Shooter.Main, tick);
		}

		internal void AttackTarget(ShooterDescription shooterDesc, Shooter shooter, int tick)
		{
			var bb = Target as BattleBuilding;
			if (bb != null && bb.Description.SpecialType == SpecialBuilding.Wall)
			{
				Object.Battle.NotifyHittingWall(Target.Position);
			}

			// Example with Belt 3: the first shot uses Cooldown and HitTime, BeltShot then becomes
			// 1 and 2 so the next two use belt timings, and after the third it wraps to 0.
			int cooldown = BeltShot != 0 ? shooterDesc.BeltCooldown : shooterDesc.Cooldown;
			int hittime = BeltShot != 0 ? shooterDesc.BeltHitTime : shooterDesc.HitTime;
			// A windup may start only once cooldown minus hit time has passed, so with cooldown
			// 1000 ms and hit time 400 ms shots land 1000 ms apart: 600 ms idle plus 400 ms
			// windup.
			if ((tick - LastAttack) * Battle.TickMilliseconds < cooldown - hittime)
				return;

			if (StartAttack == 0)
			{
				StartAttack = tick;
				if (OnPrepareToAttack != null)
				{
					OnPrepareToAttack(hittime, Target, shooterDesc.BulletType);
				}
			}

			// Resetting StartAttack to 0 sends the next call back through the cooldown gate.
			if ((tick - StartAttack) * Battle.TickMilliseconds >= hittime)
			{
				LastAttack = tick;
				StartAttack = 0;
				BeltShot++;
				if (BeltShot >= shooterDesc.Belt)
					BeltShot = 0;

				Shoot(shooterDesc, shooter, tick);
			}
		}

		protected virtual void Shoot(ShooterDescription shooterDesc, Shooter shooter, int tick)
		{
			var bullet = MakeBullet(Target, shooterDesc, shooter);
			if (bullet == null)
				return;

			// With no speed and no pause the bullet hits on the firing tick; otherwise it gets the
			// rounded-up travel ticks plus pause ticks, at least 1, and waits in the battle until
			// then.
			if (shooterDesc.ModelBulletSpeed == 0 && shooterDesc.ModelBulletPause == 0)
			{
				bullet.Explode();
			}
			else
			{
				int dist = (bullet.TargetPos - bullet.Position).Magnitude256Bad() * 4;
				int mtick = (dist / (shooterDesc.ModelBulletSpeed * 50)).Ceil() +
					(shooterDesc.ModelBulletPause   * 1000 / 50).Ceil();
				if (mtick < 1)
					mtick = 1;
				bullet.ExplodeTick = tick + mtick;

				Object.Battle.Objs.Add(bullet);
			}
		}

		protected virtual Bullet MakeBullet(LiveBattleObject target, ShooterDescription shooterDesc, Shooter shooter)
		{
			var bullet = new Bullet();
			bullet.Battle = Object.Battle;
			bullet.ShooterUnit = Object;
			bullet.ShooterDesc = shooterDesc;
			bullet.CalcDamage = CalcDamage;
			bullet.Position = Object.Position;
			bullet.Targets = DamageTargets;
			bullet.Shooter = shooter;

			// Non-targeting shots explode 70 raw units from the target toward the shooter rather
			// than on it.
			if (shooterDesc.Targeting)
				bullet.Target = target;
			else
				bullet.Target = new Explosion(Object.Battle, target.Position + (Object.Position - target.Position).NormBad(FInt.FromRaw(70)), shooterDesc.ModelSplashRange, 
					shooterDesc.BulletType);

			if (target.Type == BattleObjectType.AttackerUnit || target.Type == BattleObjectType.DefenderUnit)
			{
				if (shooterDesc.Targeting)
					bullet.TargetPos = target.Position;
				else
					bullet.TargetPos = target.Position + (Object.Position - target.Position).NormBad(FInt.FromRaw(70));
			}
			else
			{
				// Non-unit targets get a position jittered by 0.5 around their centre using the
				// battle's Random.
				bullet.TargetPos = target.Position.Rand((FInt)0.5f, Object.Battle.Random);
			}

			return bullet;
		}

        #endregion

        #region Pickup

        internal virtual FInt PickupMinRange() { return FInt.FromRaw(0); }
        internal virtual FInt PickupRange() { return FInt.FromRaw(0x8000); }

        protected LiveBattleObject PickupTarget(bool caching = false)
        {
            // With caching, returns null without scanning when no unit has spawned since the last
            // pickup, that pickup was under 20 ticks ago, and the nearest aim then lay beyond
            // range plus MaxAttackerSpeed times 384 raw.
            if (caching && _lastPickup > Object.Battle.LastSpawnTick 
                    && Object.Battle.CurrentTick - _lastPickup < 20
                    && _lastNearest > PickupRange() + Object.Battle.MaxAttackerSpeed * FInt.FromRaw(384))
                return null;

			int mindist = int.MaxValue;
			LiveBattleObject target = null;
            FInt mindist2 = FInt.FromRaw(0x7fffff);
			// Squared because SDistanceTo gives squared distances.
			var maxrange = PickupRange() * PickupRange();
            var minrange = PickupMinRange() * PickupMinRange();
			foreach (var victim in AimTargets())
			{
				if (!victim.Alive)
					continue;
				var dist = victim.Position.SDistanceTo(Object.Position);
                // Tracks the nearest alive aim whatever its range, for the caching test above.
                if (dist < mindist2)
                    mindist2 = dist;
				if (dist > maxrange || dist < minrange)
					continue;
				int d = PickupDistance((LiveBattleObject)victim, dist);
				// Strict less-than keeps the earliest aim on a tie.
				if (d < mindist)
				{
					mindist = d;
					target = (LiveBattleObject)victim;
				}	
			}

            _lastNearest = caching ? FInt.SqrtI(mindist2) : FInt.MaxValue;

			return target;
		}

		protected abstract int PickupDistance(LiveBattleObject victim, FInt sdist);

		#endregion


		#region IBattleBehaviour implementation

		public void AddEventOnPrepareToAttack(Action<int, LiveBattleObject, BulletType> action)
		{
			OnPrepareToAttack += action;
		}

		public void RemoveEventOnPrepareToAttack(Action<int, LiveBattleObject, BulletType> action)
		{
			OnPrepareToAttack -= action;
		}

		#endregion
	}

	internal abstract class TargetingBuildingBehaviour : TargetingBehaviour // Attack
	{
		#region Register aims

		/// <summary>
		/// Units registered as aims of this building; CheckInit prepares the list before the first
		/// Add.
		/// </summary>
		protected MultiLinkedListHead<BattleUnit> _aimsHead;

		internal void RegisterAim(BattleUnit aim)
		{
			_aimsHead.CheckInit();
			_aimsHead.Add(aim);
		}

		internal void UnregisterAim(BattleUnit aim)
		{
			_aimsHead.Remove(aim);
		}

		#endregion

		public TargetingBuildingBehaviour(LiveBattleObject obj, ShooterDescription shooterDesc) : base(obj, shooterDesc)
		{
		}

		#region Target selection

		/// <summary>
		/// Yields alive aims inside the ring from minRange to maxRange and, when angle is positive,
		/// within angle/2 of direction; traps measure with SDistanceToMax, others with SDistanceTo.
		/// </summary>
		protected IEnumerable<BattleUnit> AllTargets(int direction, int angle, FInt minRange, FInt maxRange)
		{
			if (_aimsHead.Empty)
				yield break;

			var minr = minRange * minRange;
			var maxr = maxRange * maxRange;

			foreach (var victim in _aimsHead.GetEnumerator())
			{
				if (!victim.Alive)
					continue;
				var sdist = this is TrapBehaviour ? victim.Position.SDistanceToMax(Object.Position) :
					victim.Position.SDistanceTo(Object.Position);
				bool inRange = sdist >= minr && sdist <= maxr;
				if (inRange && angle > 0)
				{
					inRange &= AngMath.Dif((victim.Position - Object.Position).Ang, direction) <= angle / 2;
				}
				if (inRange)
					yield return victim;
			}
		}

		protected LiveBattleObject PickupTarget_Towers(DamageBits damage = DamageBits.None, int direction = 0, int angle = 0)
		{
			if (_aimsHead.Empty)
				return null;

			int mindist = int.MaxValue;
			LiveBattleObject target = null;

            FInt mindist2 = FInt.FromRaw(0x7fffff);

			FInt maxrange = PickupRange() * PickupRange();
            FInt minrange = PickupMinRange() * PickupMinRange();
			foreach (var victim in _aimsHead.GetEnumerator())
			{
				if (!victim.Alive)
					continue;
				// A mask other than None skips units whose ReceiveDamageBits share no bit with it.
				if (damage != DamageBits.None && (victim.Description.ReceiveDamageBits & damage) == 0)
					continue;
				
				var dist = this is TrapBehaviour ? victim.Position.SDistanceToMax(Object.Position) :
					victim.Position.SDistanceTo(Object.Position);
                if (dist < mindist2)
                    mindist2 = dist;
				bool inRange = dist <= maxrange && dist >= minrange;
				if (angle > 0)
				{
					inRange &= AngMath.Dif((victim.Position - Object.Position).Ang, direction) <= angle / 2;
				}
				if (inRange)
				{
					int d = PickupDistance(victim, dist);
					if (d < mindist)
					{
						mindist = d;
						target = victim;
					}
				}
			}

			return target;
		}

        #endregion

    }
}
