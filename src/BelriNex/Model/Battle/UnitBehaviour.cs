/*
 * Moves attacking battle units and decides when they stop to shoot, and gives static helpers that
 * fill target lists from the battle's object registry. Each Tick saves the previous position. A
 * paralysed unit then drifts with a push that shrinks each tick. Otherwise Tick calls the subclass
 * Move and reports any change of ground-tower grid cell. Move works through MoveByWay,
 * ApproachTarget or ApproachTargetAroundBuildings, which update Destpoint, LastV and NearTarget,
 * and calls InAttackPoint once the unit is in range. SetTarget keeps the targeted building's
 * counters in step and invalidates navigation when a wall gains its first attacker or loses its
 * last one.
 */
using Common.Geometry;
using Common.Nexus;
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle
{
	abstract class UnitBehaviour : TargetingBehaviour
	{
		public event Action OnFlyAway;

		/// <summary>
		/// Displacement applied on the last movement step. It is zeroed in InAttackPoint and serves
		/// as the fallback heading when a ground unit is stuck in a blocked cell.
		/// </summary>
		protected FVector LastV;

		/// <summary>
		/// -1 matches no grid index, so the first Tick always calls UnitMoved and registers the
		/// unit.
		/// </summary>
		public int TowersIndex = -1;
		/// <summary>
		/// While positive, Tick skips Move and subtracts 50 per tick. For example, 200 gives four
		/// ticks of drift along PushParalized, and each tick the push shrinks to 9/10.
		/// </summary>
		protected int Paralize;
		protected FVector PushParalized;

		public bool OnWall { get; protected set;}
		public bool NearTarget { get; protected set;}

		public BattleUnit Unit {
			get  { return (BattleUnit)Object; }
		}

		protected UnitBehaviour (BattleUnit unit) : base(unit, unit.LevelDescription.ShooterDesc)
		{
		}

		internal FVector Destpoint = FVector.Zero;

		/// <summary>
		/// Falls through in order: the destination if it differs from the current position, then
		/// the target, then one LastV step ahead, then a fixed diagonal offset, so it never returns
		/// the unit's own position.
		/// </summary>
		public FVector TargetPoint {
			get {
				if (Destpoint != Unit.Position)
					return Destpoint;
				if (Target != null)
					return Target.Position;
				if (LastV != FVector.Zero)
					return Unit.Position + LastV;
				return Unit.Position + FVector.One;
			}
		}

		public override void SetTarget (LiveBattleObject target)
		{
			// Checking for a real change keeps TargetedByUnits and TargetedByWallBombers from
			// counting the same unit twice.
			if (target != Target) {
				Untarget ();
				base.SetTarget (target);
				Entarget ();
			}
		}

		/// <summary>
		/// Mirrors Entarget. When the last unit stops targeting a wall, the whole navigation is
		/// invalidated rather than just that building.
		/// </summary>
		void Untarget()
		{
			var b = Target as BattleBuilding;
			if (b != null) {
				b.TargetedByUnits --;
				if (Unit.Description.IsKamikadzee())
					b.TargetedByWallBombers --;
				if (b.Type == BattleObjectType.BldWall && b.TargetedByUnits == 0) {
					Unit.Battle.Nav.InvalidateHeavy (false);
				}
			}
		}
		void Entarget()
		{
			var b = Target as BattleBuilding;
			if (b != null) {
				b.TargetedByUnits++;
				if (Unit.Description.IsKamikadzee())
					b.TargetedByWallBombers ++;
				if (b.Type == BattleObjectType.BldWall && b.TargetedByUnits == 1)
					Unit.Battle.Nav.Invalidate(b);
			}
		}

		/// <summary>
		/// Scales damage with integer arithmetic, so results truncate. With damage 10: strong-bot
		/// HQ gives 25 or 20, other strong-bot targets give 15, weak-bot towers give 4 (Id 12) or
		/// 6, and other weak-bot targets give 7.
		/// </summary>
		int CalcFakeDamage(LiveBattleObject target)
		{
			int damage = ShooterDesc.Damage;
			if (Unit.Description.Id == 12 && Unit.Battle.FakeSetting == FakeSetting.StrongBot)
			{
				var b = target as BattleBuilding;
				bool isHq = b != null && b.Description.SpecialType == SpecialBuilding.Hq;
				if (isHq)
				{
					bool isEnemyHqDestroyed = Unit.Battle.Objs.Objs[2].Count <= 1;
					return isEnemyHqDestroyed ? damage * 5 / 2 : damage * 2;
				}
				return damage * 3 / 2;
			}
			if (Unit.Battle.FakeSetting == FakeSetting.WeakBot)
			{
				if (target.Type == BattleObjectType.BldTower)
					return Unit.Description.Id == 12 ? damage * 2 / 5 : damage * 2 / 3;
				return damage * 3 / 4;
			}

			return damage;
		}

		/// <summary>
		/// The primary-target multiplier is checked first, so the Id 14 wall bonus applies only
		/// when the multiplier is 1 or walls are not in the unit's primary target mask.
		/// </summary>
		protected override int CalcDamage(LiveBattleObject target, Shooter shooter)
		{
			if(Unit.Battle.Fake) return CalcFakeDamage(target);

			int damage;
			var shooterDesc = ShooterDesc;
			damage = shooterDesc.Damage;
			UnitDescription ud = Unit.Description;
			if (ud.PrimaryTargetDamageMuliplier != 1 && ud.IsTarget(Unit.Battle, target))
				return (damage * ud.PrimaryTargetDamageMuliplier).IntValue;
			if (ud.Id == 14 && target.Type == BattleObjectType.BldWall)
				return damage * 5;
			return damage;
		}

		public override System.Collections.Generic.IEnumerable<BattleObject> AimTargets ()
		{
			TempTargetList.Clear ();
			UnitBehaviourUtils.TargetBuildings (Unit.Description, Unit.Battle, TempTargetList);
			return TempTargetList;
		}

		/// <summary>
		/// Range never filters targets here. Distance is handled by the movement methods instead.
		/// </summary>
		public override bool TargetInRange(LiveBattleObject target)
		{
			return true;
		}

		/// <summary>
		/// Only melee units move in this method. It returns true when the unit took a step, and the
		/// squared distance to the closest point on the target is compared with the squared
		/// shooting range.
		/// </summary>
		protected bool TryApproachTarget()
		{
			Destpoint = GetClosestPoint (Unit.Position, Target, Unit.Description.IsMelee ());
			if (Unit.Description.IsMelee()) {
				if ((Destpoint - Unit.Position).SMagnitude256 > ModelBattleUtils.UnitShootFromRange(Unit.Battle, Unit.Description).S256) {
					ApproachTarget (Destpoint, 0);
					return true;
				}
			}
			return false;
		}

		// check if we can attack from here
		protected virtual bool UnitTargetFar (out int shotDist256)
		{
			// Compares squared distances. shotDist256 returns the unsquared range. Example: with
			// range 512 and an attack already started, the limit becomes 614 and is compared
			// squared as 376996.
			var targetPos = Target.Position;
			var dist256 = Unit.Position.SDistanceTo256 (targetPos);
			var shotDist = ModelBattleUtils.UnitShootFromRange (Unit.Battle, Unit.Description).RawValue;
			shotDist256 = shotDist;
			if (StartAttack > 0) // in this case dist is not 200% shot dist, just 120%
				shotDist = shotDist * 12 / 10;
			shotDist *= shotDist;
			return dist256 > shotDist;
		}

		protected bool TryAttackUnit(int tick, bool moved)
		{
			int dist;
			// The unit stays to attack only when in range and it either did not move this tick,
			// flies, or is ranged. A melee ground unit that moved must step again.
			bool dontMove = (!UnitTargetFar(out dist) && (!moved || Unit.IsAir || !Unit.Description.IsMelee()));

			if (dontMove)
				InAttackPoint (tick);
			else if (StartAttack > 0) {
				ForceTargetChanged ();
				StartAttack = 0;
				BeltShot = 0;
			}
			return dontMove;
		}
		/// <summary>
		/// Step length is ModelSpeed raw / 20, capped by the distance still needed. For example,
		/// speed 2000 gives a step of 100, but with 60 left the step is 60. NearTarget allows 256
		/// raw units beyond shooting range.
		/// </summary>
		protected void ApproachTarget (FVector p, int needDist256 = 0)
		{
			var delta = p - Unit.Position;
			var dist256 = delta.Magnitude256Bad ();
			int dist = dist256 - needDist256;
			if (dist < 0) dist = 0;
			var speed = Unit.Description.ModelSpeed.RawValue / 20;
			var min = dist >= speed ? speed : dist;
			if (min > 0) {
				LastV = delta.MulDiv (min, dist256);
				Unit.Position += LastV;
			} else if (Target == null) {
				Unit.Battle.Log.Warn ("Strange, no target but in dest point");
			}
			NearTarget = Target != null && !(dist256 - ModelBattleUtils.UnitShootFromRange(Unit.Battle, Unit.Description).RawValue  > 256);
			if (Target is BattleBuilding) {
				StartAttack = 0;
				BeltShot = 0;
			}
		}

		/// <summary>
		/// Takes the same step as ApproachTarget but reads the defenders map for ground units (1
		/// blocked, 2 wall). If both the current and next cells are blocked, it tries LastV, then
		/// an axis step along LastV's larger component, then the other axis. If the current cell is
		/// free, the step is kept as is.
		/// </summary>
		protected void ApproachTargetAroundBuildings(FVector p, int needDist256)
		{
			var delta = p - Unit.Position;
			var dist256 = delta.Magnitude256Bad ();
			int dist = dist256 - needDist256;
			if (dist < 0) dist = 0;
			var speed = Unit.Description.ModelSpeed.RawValue / 20;
			var min = dist >= speed ? speed : dist;
			if (min > 0) {
				var dv = delta.MulDiv (min, dist256);
				var newPos = Unit.Position + dv;
				// A shortened final step stores a zero heading, so Destpoint below collapses onto
				// the new position.
				if (min < speed)
					dv = FVector.Zero;
				if (!Unit.Description.IsAir())
				{
					var nav = Unit.Battle.Nav;
					var map = nav.DefendersNavigationMap().Map();

					var startBlocked = map[Unit.Position] == 0;
					if (map[newPos] == 1) // blocked cell
					{
						// find a way
						if (startBlocked)
						{
							// The assignment inside the index resets newPos to a LastV step before
							// the map is tested.
							if (LastV.IsZero () || map[newPos = Unit.Position + LastV] != 0) // not good
							{
								bool xMajor = Math.Abs(LastV.X.RawValue) > Math.Abs(LastV.Y.RawValue);
								dv = xMajor ? new FVector(LastV.X >= 0 ? speed : -speed, 0, true) : new FVector(0, LastV.Y >= 0 ? speed : -speed, true);
								newPos = Unit.Position + dv;
								if (map[newPos] == 1) // blocked cell
									dv = xMajor ? new FVector(0, LastV.Y >= 0 ? speed : -speed, true) : new FVector(LastV.X >= 0 ? speed : -speed, 0, true);
								newPos = Unit.Position + dv;
							}
							else
								dv = LastV;
						}
					}
					OnWall = HasWallNear (newPos, map);
				}
				LastV = dv;
				Unit.Position = newPos;
				// Destpoint is set ten steps ahead along the current heading, which TargetPoint
				// then reports.
				Destpoint = newPos + dv*10;
			}
			NearTarget = Target != null && !(dist256 - ModelBattleUtils.UnitShootFromRange(Unit.Battle, Unit.Description).RawValue  > 1);
		}

		/// <summary>
		/// HadWallNear is checked first to skip the map reads. After that, the cell and its four
		/// neighbours 128 raw units away are tested for value 2.
		/// </summary>
		private bool HasWallNear(FVector pos, PFMap map)
		{
			var cell = map.Pos2Index(pos);
			if (!Unit.Battle.Objs.HadWallNear(cell))
				return false;
			return map[cell] == 2 ||
				map[pos+new FVector(0, +128, true)] == 2 || 
				map[pos+new FVector(+128, 0, true)] == 2 || 
				map[pos+new FVector(0, -128, true)] == 2 || 
				map[pos+new FVector(-128, 0, true)] == 2;
		}

		public override void Tick (int tick)
		{
			Unit.PrevPosition = Unit.Position;
			if (Paralize > 0) {
				Paralize -= 50;
				Unit.Position += PushParalized;
				PushParalized = PushParalized.MulDiv (9, 10);
				return;
			}
			Move (tick);
			// UnitMoved is called only when the grid index actually changes, passing both the old
			// and the new index.
			var towers = Unit.Battle.Objs.GroundTowers.Pos2Index (Unit.Position);
			if (towers != TowersIndex) {
				Unit.Battle.Objs.UnitMoved (Unit, TowersIndex, towers);
				TowersIndex = towers;
			}
		}

		protected abstract void Move (int tick);

		/// <summary>
		/// Uses the squared distance to the closest point of the victim rather than its centre.
		/// sdist is ignored.
		/// </summary>
		protected override int PickupDistance (LiveBattleObject victim, FInt sdist)
		{
			return GetClosestDelta (Object.Position, victim, false).SMagnitude256;
		}

		/// <summary>
		/// Sums the legs from the unit through the remaining waypoints, stopping before the last
		/// one, then adds the distance from the last visited point to the closest point of the
		/// target.
		/// </summary>
		protected int PathDistToTarget256()
		{
			int dist = 0;
			var prev = Unit.Position;
			for (int i = Unit.CurrentWayPoint; i < Unit.WayPoints.Count - 1; ++i) {
				var p = Unit.WayPoints [i];
				dist += prev.DistanceTo256Bad (p);
				prev = p;
			}
			dist += GetClosestDelta (prev, Target, true).Magnitude256Bad ();
			return dist;
		}

		/// <summary>
		/// A waypoint counts as reached within 30 raw units (squared 900), and GetOrLast keeps
		/// Destpoint valid past the end. The unit attacks when the waypoints are used up, or when
		/// it is a melee unit on the last waypoint already within range of the target.
		/// </summary>
		protected void MoveByWay(int tick, bool attack = true)
		{
			if (Unit.CurrentWayPoint < Unit.WayPoints.Count) {
				Destpoint = Unit.WayPoints [Unit.CurrentWayPoint];
				int dist;
				var pos = Unit.Position;
				dist = pos.SDistanceTo256 (Destpoint);
				if (dist < 30 * 30) { // halfcell--we assume that waypoints are rather precise, because the are extended precisely near buildings 
					Unit.CurrentWayPoint += 1;
					Destpoint = Unit.WayPoints.GetOrLast (Unit.CurrentWayPoint);
				}
			}
			if (Unit.CurrentWayPoint == Unit.WayPoints.Count || (Unit.Description.IsMelee() && GetClosestDelta(Unit.Position, Target, true).SMagnitude256 < ModelBattleUtils.UnitShootFromRange(Unit.Battle,Unit.Description).S256 && Unit.CurrentWayPoint >= Unit.WayPoints.Count - 1)) { // last wp or already fight
				if (attack)
					InAttackPoint (tick);
			} else
				ApproachTarget (Destpoint);
		}

		protected virtual void InAttackPoint(int tick)
		{
			// Ranged units aim Destpoint at the target so TargetPoint faces it. Melee units keep
			// their approach point.
			if (!Unit.Description.IsMelee())
				Destpoint = Target.Position;
			AttackTarget (tick);
			LastV = FVector.Zero;
			NearTarget = true;
		}

		public int FutureTarget()
		{
			return Target != null ? Target.Id : 0;
		}

		protected void DoFlyAway()
		{
			if (OnFlyAway != null)
				OnFlyAway ();
		}

		/// <summary>
		/// Releases the target counters so buildings do not keep counting a dead unit.
		/// </summary>
		public virtual void Death ()
		{
			Untarget ();
		}

		public virtual void AttackedByUnit(BattleUnit unit)
		{
		}
	}

	static class UnitBehaviourUtils
	{
		public static bool IsTarget(this UnitDescription unit, Battle battle, BattleObject b)
		{
			// Tests the bit at the object's type index in the unit's primary target mask. Shift
			// binds tighter than &, so no extra parentheses are needed.
			return ((1 << (int)(b.Type) & ModelBattleUtils.UnitPrimaryTarget(battle, unit)) != 0);
		}

		/// <summary>
		/// Returns the first unit in registry slot 10 whose ReceiveDamageBits overlap this unit's
		/// DamageBits and that lies within reach. Reach is the larger of the two shooting ranges,
		/// at least 2, plus 32 raw units, compared squared.
		/// </summary>
		public static BattleUnit AttackableDefender(this GroundUnitBehaviour beh)
		{
			var battle = beh.Unit.Battle;
			var objs = battle.Objs;
			var defs = objs.Objs [10];
			for (int i = 0; i < defs.Count; ++i) {
				var unit = (BattleUnit)defs [i];
				if ((unit.Description.ReceiveDamageBits & beh.Unit.LevelDescription.ShooterDesc.DamageBits) != 0) {
					var r = ModelBattleUtils.UnitShootFromRange (battle, unit.Description);
					var r2 = ModelBattleUtils.UnitShootFromRange (battle, beh.Unit.Description);
					if (r2 > r)
						r = r2;
					if (r < 2)
						r = 2;
					r += FInt.FromRaw (32);
					if (beh.Unit.Position.SDistanceTo256 (unit.Position) < r.RawValue * r.RawValue)
						return unit;
				}
			}
			return null;
		}

		public static bool FilterTesla(BattleObject o)
		{
			return o.Type == BattleObjectType.BldTower && !((BattleBuilding)o).VisibleTower;
		}

		/// <summary>
		/// Looks up primary target types first and falls back to mask 112 only when nothing was
		/// found. Both passes drop towers that are not visible.
		/// </summary>
		public static void TargetBuildings(this UnitDescription unit, Battle battle, List<BattleObject> list)
		{
			var objs = battle.Objs;
			objs.AppendTypes (list, ModelBattleUtils.UnitPrimaryTarget (battle, unit), FilterTesla);
			if (list.Count == 0)
				objs.AppendTypes (list, 112, FilterTesla);
		}

		public static void TargetUnits(this UnitDescription unit, Battle battle, List<BattleObject> list, Func<BattleObject, bool> filter = null)
		{
			var objs = battle.Objs;
			objs.AppendDefenderUnits (list, unit.Level (1).ShooterDesc.DamageBits, filter);
		}

		/// <summary>
		/// Tries in order: primary buildings, then defender units if bit 16 is in the primary mask,
		/// then mask 112 buildings together with defender units. It stops at the first step that
		/// adds anything.
		/// </summary>
		public static void TargetBuildingsOrUnits(this UnitDescription unit, Battle battle, List<BattleObject> list)
		{
			var objs = battle.Objs;
			DamageBits db = unit.Level (1).ShooterDesc.DamageBits;
			objs.AppendTypes (list, ModelBattleUtils.UnitPrimaryTarget (battle, unit), FilterTesla);
			if (list.Count > 0)
				return;
			if ((ModelBattleUtils.UnitPrimaryTarget (battle, unit) & 16) != 0) {
				objs.AppendDefenderUnits (list, db);
				if (list.Count > 0)
					return;
			}
			objs.AppendTypes (list, 112, FilterTesla);
			objs.AppendDefenderUnits (list, db);
		}

		public static void DamageTargetsForDefenders(this UnitDescription unit, Battle battle, List<BattleObject> list)
		{
			var objs = battle.Objs;
			DamageBits datt = unit.Level (0).ShooterDesc.DamageBits;
			objs.AppendAttackerUnits (list, datt);
		}

		/// <summary>
		/// A defender-unit target is already included by AppendDefenderUnits, so only other target
		/// types are added explicitly. All buildings are added when there is no target.
		/// </summary>
		public static void DamageTargetsForAttackers(this UnitDescription unit, Battle battle, BattleObject target, List<BattleObject> list)
		{
			var objs = battle.Objs;
			DamageBits datt = unit.Level (0).ShooterDesc.DamageBits;
			objs.AppendDefenderUnits (list, datt);
			if (target == null)
				objs.AppendBuildings (list);
			else if(target.Type != BattleObjectType.DefenderUnit)
				list.Add (target);
		}
		public static void DamageTargetsForHealer(this BattleUnit unit, List<BattleObject> list)
		{
			if (unit.Side == BattleSide.Attacker)
				unit.Battle.Objs.AppendAttackerUnits (list, unit.LevelDescription.ShooterDesc.DamageBits);
			else
				unit.Battle.Objs.AppendDefenderUnits(list, unit.LevelDescription.ShooterDesc.DamageBits);
		}


		/// <summary>
		/// Air units get the list back unchanged. For ground units, the mask keeps only the bits of
		/// 632 absent from the primary mask, invisible towers are removed from the whole list, and
		/// mask 520 is used if the list is then empty.
		/// </summary>
		public static List<BattleObject> AppendWalls (this UnitDescription unit, Battle battle, List<BattleObject> list)
		{
			var objs = battle.Objs;
			if (unit.IsAir())
				return list;
			objs.AppendTypes (list, (ModelBattleUtils.UnitPrimaryTarget (battle, unit) ^ 632) & 632);
			list.RemoveAll((o) => o.Type == BattleObjectType.BldTower && !((BattleBuilding)o).VisibleTower);
			if (list.Count == 0) {
				objs.AppendTypes (list, 520);
			}
			return list;
		}

		/// <summary>
		/// Adds random jitter that grows with distance, with none at 200 or below. Example: with
		/// dist 1500 and the default add of 512, the bound passed to Next is 1224.
		/// </summary>
		public static int RandomizedPickupDistance(FVector delta, Battle battle, int add = 512)
		{
			int dist = delta.Magnitude256Bad ();
			if (dist > 2000)
				dist += RandomUtils.Next (battle.Random, 0, 1112 + add);
            else if (dist > 1000)
				dist += RandomUtils.Next (battle.Random, 0, 712 + add);
			else if (dist > 200)
				dist += RandomUtils.Next (battle.Random, 0, 256 + add);
			return dist;
		}

		public static int RandomizedPickupDistance(LiveBattleObject victim, LiveBattleObject unit)
		{
			var delta = victim.Position - unit.Position;
			return RandomizedPickupDistance (delta, unit.Battle);
		}
	}
}
