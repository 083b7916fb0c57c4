/*
 * Drives a tower that fires an expanding ring instead of a projectile. Shoot only records the
 * firing tick. Each later Tick grows the ring radius from the minimum to the maximum range and
 * pushes each flying unit in that band once, away from the tower. Target picking and attacking
 * pause until the wave ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;

namespace BelriNex.Model.Battle {
	class AirSweeperBehaviour : TargetingBuildingBehaviour {
		private readonly BattleBuilding _building;

		private readonly Config.TowerLevel _level;

		private int _waveStart;
		private List<int> _pushed = new List<int>();

		public AirSweeperBehaviour(BattleBuilding building) 
		: base(building, ((Config.TowerLevel)building.LevelDescription).ShooterDesc) {
			_building = building;
			_level = (Config.TowerLevel)building.LevelDescription;
			building.AttackBits = _level.ShooterDesc.DamageBits;
		}

		public override bool TargetInRange(LiveBattleObject target) {
			FInt visDist = target.Position.SDistanceTo(_building.Position);
			// Both range bounds are inclusive.
			return visDist <= _level.ModelSRange && visDist >= _level.ModelSMinRange;
		}

		public override IEnumerable<BattleObject> AimTargets() {
			return _aimsHead.GetEnumerator().Cast<BattleObject>();
		}

		public override IEnumerable<BattleObject> DamageTargets() {
			return AimTargets();
		}


		public override void Tick(int tick) {
			if (_waveStart > 0) {
				// Wave length in ticks. For example, raw Range 1000 and raw bullet speed 100 give
				// 1000 * 20 / 100 = 200. The bullet speed must be non-zero.
				int total = _level.Range.RawValue * 20 / _level.ShooterDesc.ModelBulletSpeed.RawValue;
				int elapsed = tick - _waveStart;
				if (elapsed > total) {
					_waveStart = 0;
					_pushed.Clear();
				} else {
					// The radius grows linearly: at elapsed 50 of a total of 200 it sits a quarter
					// of the way from MinRange to Range.
					FInt r = _level.MinRange + elapsed * (_level.Range - _level.MinRange) / total;
					foreach (BattleUnit unit in AllTargets(((BattleBuilding)Object).Mode * 512, 1200, r, r + 2)) {
						// The thin band from r to r + 2 can catch a unit on several ticks in a
						// row, so _pushed ensures it is pushed only once per wave.
						if (_pushed.Contains(unit.Id)) continue;
						_pushed.Add(unit.Id);
						var flying = unit.Behaviour as FlyingUnitBehaviourBase;
						if (flying != null) {
							// The push has magnitude Damage / 100 along the tower-to-unit
							// direction; units without flying behaviour are skipped.
							flying.Push((unit.Position - Object.Position).NormBad(
								new FInt(_level.ShooterDesc.Damage) / 100));
						}
					}
					// While a wave runs, no retargeting or shooting happens.
					return;
				}
			}
			CheckTarget();
			if (Target == null) {
				LiveBattleObject target = PickupTarget_Towers(0, ((BattleBuilding)Object).Mode * 512, 1200);
				SetTarget(target);
			}
			if (Target != null) {
				AttackTarget(tick);
			}
		}

		/// <summary>
		/// Only starts a wave; a _waveStart of 0 means no wave is running.
		/// </summary>
		protected override void Shoot(Config.ShooterDescription shooterDesc, Shooter shooter, int tick) {
			_waveStart = tick;
		}

		internal override FInt PickupMinRange() {
			return _level.MinRange;
		}

		internal override FInt PickupRange() {
			return _level.Range;
		}

		/// <summary>
		/// Ignores sdist and measures the offset from the tower with Magnitude256Bad instead.
		/// </summary>
		protected override int PickupDistance(LiveBattleObject victim, FInt sdist) {
			var origin = Object.Position;
			return (victim.Position - origin).Magnitude256Bad();
		}
	}
}
