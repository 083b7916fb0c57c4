/*
 * Builds the on-screen visuals for a battle bullet. CreateContainerBullet switches on the
 * shooter's bullet type and does one of three things: it creates pooled BulletComponent movers,
 * plays a one-shot effect at the target, or hands the shot to a scene component that already
 * exists, such as a trap, tesla, dragon or flamethrower shooter. Most paths take a start point
 * from the shooter's ShoterComponent and an end point from the target's building bullet position,
 * its 3D model or the bullet's model target. Flight length comes from LengthTick, and trajectory,
 * rotation and scale delegates turn a progress value into each frame's transform. The static
 * ParabolaSpeeding table eases the parabolic paths through MapK.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Common.Nexus;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using BelriNex.Model.User;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public static class BattleModelBulletsFactory
	{
		/// <summary>
		/// Raises the aim point 0.2 units above a unit model's transform. The same offset is passed
		/// to SetTargetModel and MoveTo, so tracked targets keep that height.
		/// </summary>
		static readonly Vector3 OffsetUnit = new Vector3(0, 0.2f, 0);

		/// <summary>
		/// Holds 101 samples of (i/100)^0.75. For example, index 50 gives 0.5^0.75 ≈ 0.59, so eased
		/// shots cover ground quickly at first and slow down near the end.
		/// </summary>
		static readonly float[] ParabolaSpeeding = new float[101];

		/// <summary>
		/// Runs once before the table is first used. Entry 0 is 0 and entry 100 is 1, so eased
		/// progress still starts and ends exactly at the endpoints.
		/// </summary>
		static BattleModelBulletsFactory()
		{
			for (int i = 0; i < ParabolaSpeeding.Length; i++)
				ParabolaSpeeding[i] = Mathf.Pow((float)i / (ParabolaSpeeding.Length - 1), 0.75f);
		}

		/// <summary>
		/// Returns the components for the scene to run. It returns null for TrapBomb, TrapBigBomb
		/// and TrapMomentoMore, and also when a healer, air or clipper shooter is not found.
		/// Several paths return an empty container because other components draw the shot. An
		/// unlisted type throws ArgumentOutOfRangeException.
		/// </summary>
		public static Container<IComponent> CreateContainerBullet(Bullet bullet, BattleScene scene)
		{
			switch (bullet.ShooterDesc.BulletType)
			{
				case BulletType.Turret:
					// The final true gives the target explosion a mass-effect id, so the pool can
					// skip it when too many play at once.
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurret, 2, GetStandartEffectAtTargetPos(bullet), MoverTransform.TrajectoryLinear, MoverTransform.RotateToTarget, null, true);

				case BulletType.TurretCrossBow:
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurretCrossbow, 4, GetStandartEffectAtTargetPos(bullet), MoverTransform.TrajectoryLinear, MoverTransform.RotateToTarget);

				case BulletType.TurretSniper:
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurretSniper, 2, BattlePoolManager.Effect.BulletSniperHit, MoverTransform.TrajectoryLinear, MoverTransform.RotateToTarget);

				case BulletType.TurretMortar:
					// The mortar has no effect at the target (Undefined), keeps an identity
					// rotation, and passes true to shake the camera when the shell lands.
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurretMortar, 2, BattlePoolManager.Effect.Undefined, TrajectoryMortarParabola, MoverTransform.RotateIdentity, null, false, true);

				case BulletType.TurretAir:
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurretAir, 2, BattlePoolManager.Effect.BulletHitOnHelicopter, TrajectoryTurretAirRocket, MoverTransform.RotateByMove);

				case BulletType.TurretSungun:
					// Advances the shooter to its next target before the bullet is built;
					// DisablePrepareAttackEffect does nothing if no shooter is found.
					DisablePrepareAttackEffect(bullet, scene);
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletTurretSungun, 2, BattlePoolManager.Effect.ExplosionSungun, MoverTransform.TrajectoryLinear, null);

				case BulletType.TurretTesla:
					return CreateContainerTesla(bullet, scene);

				case BulletType.TurretFlameThrower:
					return CreateFlame(bullet, scene);

				case BulletType.UnitArcher:
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletUnitArcher, 8, BattlePoolManager.Effect.ExplosionUnitArcher, TrajectoryArcherParabola, null, null, true);

				case BulletType.UnitBazooka:
					return StandartBullet(bullet, scene, BattlePoolManager.Effect.BulletUnitBazooka, 2, BattlePoolManager.Effect.ExplosionUnitBazooka, TrajectoryRocket, MoverTransform.RotateByMoveSmoth, null, true);

				case BulletType.UnitDragon:
					return CreateContainerDragonBullet(bullet, scene);

				case BulletType.Letank:
				{
					// Nothing flies here: the target building shakes at once (pause 0) and the
					// explosion appears straight at the target.
					ShakeBuilding(bullet, scene, 0);
					return CreateEffectAtTarget(bullet, scene, BattlePoolManager.Effect.ExplosionLetank);
				}

				case BulletType.UnitHealer:
					return CreateContainerHealerBullet(bullet, scene);

				case BulletType.UnitAir:
					return CreateContainerAirBullet(bullet, scene);

				case BulletType.MachineGun:
					AudioSoundExt.Play(BattlePoolManager.Effect.MachinegunSound);
					return CreateEffectAtTarget(bullet, scene, BattlePoolManager.Effect.MachineGunSplash);

				case BulletType.UnitClipper:
				{
					return CreateContainerAirBombBullet(bullet, scene, BattlePoolManager.Effect.BulletUnitPveClipper, BattlePoolManager.Effect.TrapAirExplosion);
				}

				case BulletType.TrapBomb:
				case BulletType.TrapBigBomb:
				case BulletType.TrapMomentoMore:
					// These trap types create no view components for the shot.
					return null;

				case BulletType.TrapAir:
				case BulletType.TrapAirDirect:
				{
					return CreateContainerTrapAir(bullet, scene);
				}

				default:
					throw new ArgumentOutOfRangeException("Unknown bulletType=" + bullet.ShooterDesc.BulletType);
			}
		}

		/// <summary>
		/// Buildings get their aim point from the BuildingBullets prefab, based on the start point
		/// and the Pve flag. A target with Id 0 uses its converted model position. Other targets
		/// aim at their 3D model (Model if set, else Root) plus OffsetUnit, and targetModel is
		/// returned so the bullet can follow it. A null target or one with no model gives
		/// Vector3.zero and a null targetModel.
		/// </summary>
		public static Vector3 GetTargetPos(LiveBattleObject target, Model.Battle.Battle battle, BattleScene scene, Vector3 startPos, out Transform targetModel)
		{
			var building = target as IBuilding;
			if (building != null)
			{
				targetModel = null;
				return Share.PrefabLinks.BattleEffects.BuildingBullets.GetBulletPos(building, startPos, battle.Pve);
			}
			if (target != null)
			{
				if (target.Id == 0)
				{
					targetModel = null;
					return View.Model2View(target.Position);
				}
				var model3D = scene.GetComponent<I3DModelComponent>(target.Id);
				if (model3D != null)
				{
					targetModel = model3D.Model == null ? model3D.Root.transform : model3D.Model.transform;
					return targetModel.position + OffsetUnit;
				}
			}
			targetModel = null;
			return Vector3.zero;
		}

		private static BattlePoolManager.Effect GetStandartEffectAtTargetPos(Bullet bullet)
		{
			var hero = bullet.Target as BattleUnit;
			// Targets with description id 10 get the bullet hit instead of the standard one.
			return hero != null && hero.Description.Id == 10 ? BattlePoolManager.Effect.BulletHit : BattlePoolManager.Effect.Explosion;
		}

		/// <summary>
		/// This is the shared single-bullet path. It resolves start and end points, takes the
		/// bullet object from the pool (growing the pool by increasePoolIfEmpty when empty), and
		/// builds one BulletComponent. scaleMode is optional, and MassEffectId is set only when a
		/// target effect exists.
		/// </summary>
		private static Container<IComponent> StandartBullet(Bullet bullet, BattleScene scene, BattlePoolManager.Effect startEffect,
			int increasePoolIfEmpty, BattlePoolManager.Effect effectAtTargetPos,
			MoverTransform.MoverTrajectory trajectoryPos, MoverTransform.MoverRotate trajectoryRotate, MoverTransform.MoverTrajectory scaleMode = null, bool skipMassEffect = false, bool shakeCameraAtTarget = false)
		{
			float pause;
			Vector3 startPos;
			Quaternion startRotation;
			// Passing true also fires the shooter's muzzle flash, and the flash length becomes the
			// bullet's start pause.
			GetStartPos(bullet, scene, true, out startPos, out startRotation, out pause);
			Transform targetModel;
			var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);
			var model = Share.Pools.BattlePool.GetEffect(startEffect, increasePoolIfEmpty);
			var comp = new BulletComponent(bullet.Battle, model, startPos, targetPos, startRotation, pause, LengthTick(bullet), trajectoryPos, trajectoryRotate, scaleMode);
			if (effectAtTargetPos != BattlePoolManager.Effect.Undefined)
				comp.AddEffectAtTargetPos(effectAtTargetPos);
			if (targetModel != null)
				comp.SetTargetModel(targetModel, OffsetUnit);
			if (skipMassEffect && effectAtTargetPos != BattlePoolManager.Effect.Undefined)
				comp.MassEffectId = effectAtTargetPos.ToString();
			comp.ShakeCameraAtTarget = shakeCameraAtTarget;

			var result = new Container<IComponent>(2);
			result.Add(comp);
			AudioSoundExt.Play(startEffect);
			return result;
		}

		/// <summary>
		/// Adds no bullet component and returns an empty container; the dragon shooter's own
		/// ShowExplosion draws the attack. A missing shooter only logs a warning, after the target
		/// building has already been shaken.
		/// </summary>
		private static Container<IComponent> CreateContainerDragonBullet(Bullet bullet, BattleScene scene)
		{
			AudioSoundExt.Play(BattlePoolManager.Effect.BulletUnitDragon);
			var result = new Container<IComponent>(2);
			const float pause = 0;
			ShakeBuilding(bullet, scene, pause);
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id) as UnitShoterDragon;
			if (shoter != null)
				shoter.ShowExplosion(pause);
			else
				Debug.LogWarning("[DragonBullet] Undefined shooter id=" + bullet.ShooterUnit.Id);

			return result;
		}

		/// <summary>
		/// Places a pooled effect at the target, facing back toward the start point. With
		/// skipMassEffect left true, SkipMassEffect.CanPlay decides from the effect name and
		/// position whether to spawn it. The sound plays either way, and the returned container is
		/// empty.
		/// </summary>
		private static Container<IComponent> CreateEffectAtTarget(Bullet bullet, BattleScene scene, BattlePoolManager.Effect effect, bool skipMassEffect = true)
		{
			var result = new Container<IComponent>(2);

			Vector3 startPos;
			Quaternion startRotation;
			float pause;
			GetStartPos(bullet, scene, true, out startPos, out startRotation, out pause);

			Transform targetModel;
			var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);

			if (!skipMassEffect || Share.Pools.BattlePool.SkipMassEffect.CanPlay(effect.ToString(), targetPos))
			{
				var model = Share.Pools.BattlePool.GetPooledObject(effect, 2);
				model.Model.transform.position = targetPos;
				model.Model.transform.rotation = Quaternion.LookRotation(startPos - targetPos);
			}

			AudioSoundExt.Play(effect);
			return result;
		}

		/// <summary>
		/// Fires three healer projectiles along the same start-to-target line. The loop index
		/// serves as each one's pause (0, 1, 2), and ScaleHealerBullet grows each one. A missing
		/// shooter returns null before any sound plays.
		/// </summary>
		private static Container<IComponent> CreateContainerHealerBullet(Bullet bullet, BattleScene scene)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter == null)
				return null;
			shoter.GotoNextTarget();

			Vector3 startPos;
			Quaternion startRotation;
			shoter.GetBulletWorldPosition(out startPos, out startRotation);

			Transform targetModel;
			var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);

			var result = new Container<IComponent>(2);
			// Shortens the flight by 2 but keeps it at least 0.1. For example, a LengthTick of 5
			// gives 3, and 1.5 gives 0.1.
			var explosionDelay = Mathf.Max(0.1f, LengthTick(bullet) - 2);
			for (var i = 0; i < 3; i++)
			{
				var effect = Share.Pools.BattlePool.GetEffect(i == 0 ? BattlePoolManager.Effect.BulletUnitHealer1 :
					i == 1 ? BattlePoolManager.Effect.BulletUnitHealer2 : BattlePoolManager.Effect.BulletUnitHealer3, 8);
				var comp = new BulletComponent(bullet.Battle, effect, startPos, targetPos, startRotation, i, explosionDelay, MoverTransform.TrajectoryLinear, MoverTransform.RotateToTarget, ScaleHealerBullet);
				if (targetModel != null)
					comp.SetTargetModel(targetModel, OffsetUnit);
				result.Add(comp);
			}
			AudioSoundExt.Play(BattlePoolManager.Effect.BulletUnitHealer1);
			return result;
		}

		/// <summary>
		/// Drops two barrels. Each has its own random tumble (+90 and -90 degrees about a random
		/// axis), accelerating movement, and a barrel explosion where it lands.
		/// </summary>
		private static Container<IComponent> CreateContainerAirBullet(Bullet bullet, BattleScene scene)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter == null)
				return null;
			shoter.GotoNextTarget();
			var result = new Container<IComponent>(2);

			Vector3 startPos;
			Quaternion startRotation;
			shoter.GetBulletWorldPosition(out startPos, out startRotation);

			var targetPos = FindTargetPosForBarrel(bullet, startPos);

			var bulletEffect = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.BulletUnitAir, 8);
			var rotation1 = new RandomBarrelRotate(startRotation, 90);
			var bulletComp = new BulletComponent(bullet.Battle, bulletEffect, startPos, targetPos, startRotation, 0f,
				LengthTick(bullet), MoverTransform.TrajectorySpeedup, rotation1.Rotate, null);
			bulletComp.AddEffectAtTargetPos(BattlePoolManager.Effect.ExplosionBarrel);
			result.Add(bulletComp);

			// The start point is read again for the second barrel, and its landing spot is
			// computed from that new start.
			shoter.GetBulletWorldPosition(out startPos, out startRotation);
			targetPos = FindTargetPosForBarrel(bullet, startPos);

			bulletEffect = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.BulletUnitAir, 8);
			var rotation2 = new RandomBarrelRotate(startRotation, -90);
			bulletComp = new BulletComponent(bullet.Battle, bulletEffect, startPos, targetPos, startRotation, 0f,
				LengthTick(bullet), MoverTransform.TrajectorySpeedup, rotation2.Rotate, null);
			bulletComp.AddEffectAtTargetPos(BattlePoolManager.Effect.ExplosionBarrel);
			result.Add(bulletComp);

			AudioSoundExt.Play(BattlePoolManager.Effect.BulletUnitAir);
			return result;
		}

		/// <summary>
		/// Drops one bomb in the same way as a single air barrel. Unlike CreateContainerAirBullet,
		/// it does not advance the shooter's target.
		/// </summary>
		private static Container<IComponent> CreateContainerAirBombBullet(Bullet bullet, BattleScene scene, BattlePoolManager.Effect bomb, BattlePoolManager.Effect effectAtTargetPos)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter == null)
				return null;
			var result = new Container<IComponent>(2);

			Vector3 startPos;
			Quaternion startRotation;
			shoter.GetBulletWorldPosition(out startPos, out startRotation);

			var targetPos = FindTargetPosForBarrel(bullet, startPos);

			var bulletEffect = Share.Pools.BattlePool.GetEffect(bomb, 4);
			var rotation = new RandomBarrelRotate(startRotation, 90);
			var bulletComp = new BulletComponent(bullet.Battle, bulletEffect, startPos, targetPos, startRotation, 0f,
				LengthTick(bullet), MoverTransform.TrajectorySpeedup, rotation.Rotate, null);
			if (effectAtTargetPos != BattlePoolManager.Effect.Undefined)
				bulletComp.AddEffectAtTargetPos(effectAtTargetPos);
			result.Add(bulletComp);

			AudioSoundExt.Play(bomb);
			return result;
		}

		/// <summary>
		/// Moves the trap's existing model with MoveTo instead of adding a new component; it always
		/// returns an empty container. It aims at the bullet's model target point and follows the
		/// model of the targeting behaviour's target when one is found. The direct variant has no
		/// trap effect, shrinks near the end and gets 3 extra ticks. The other variant takes its
		/// effect from the bullet type and the shooter's level.
		/// </summary>
		private static Container<IComponent> CreateContainerTrapAir(Bullet bullet, BattleScene scene)
		{
			var comp = scene.GetComponent<TrapBattleModelComponent>(bullet.ShooterUnit.Id);
			if (comp != null)
			{
				var targetPos = View.Model2View(bullet.TargetPos);
				Transform targetModel = null;
				var aiTargeting = bullet.ShooterUnit.Behaviour as ITargetingBehaviour;
				if (aiTargeting != null && aiTargeting.Target != null)
				{
					var model3D = scene.GetComponent<I3DModelComponent>(aiTargeting.Target.Id);
					if (model3D != null)
						targetModel = model3D.Model == null ? model3D.Root.transform : model3D.Model.transform;
				}
				var isDirect = bullet.ShooterDesc.BulletType == BulletType.TrapAirDirect;
				var lengthTick = LengthTick(bullet);
				BattlePoolManager.Effect trapEffect;
				MoverTransform.MoverTrajectory scaleTrajectory;
				if (isDirect)
				{
					trapEffect = BattlePoolManager.Effect.Undefined;
					scaleTrajectory = ScaleTrapAirDirect;
					lengthTick += 3;
				}
				else
				{
					trapEffect = Share.Pools.BattlePool.GetTrapEffect(bullet.ShooterDesc.BulletType, GetShoterLevel(bullet));
					scaleTrajectory = null;
				}

				comp.MoveTo(lengthTick, targetPos, targetModel, OffsetUnit, TrajectoryTrapAir, null, scaleTrajectory, trapEffect);
			}
			else
				Debug.LogError("Undefined TrapBattleModelComponent for trap " + bullet.ShooterUnit);

			return new Container<IComponent>(2);
		}

		/// <summary>
		/// Takes the level from a building or unit shooter; any other shooter counts as level 0.
		/// </summary>
		private static int GetShoterLevel(Bullet bullet)
		{
			var building = bullet.ShooterUnit as BattleBuilding;
			if (building != null)
				return building.Level;
			var unit = bullet.ShooterUnit as BattleUnit;
			if (unit != null)
				return unit.Level;
			return 0;
		}

		/// <summary>
		/// The flamethrower shooter's ShowFlash draws the flame toward the target. The sound plays
		/// even when the shooter is missing.
		/// </summary>
		private static Container<IComponent> CreateFlame(Bullet bullet, BattleScene scene)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter != null)
				shoter.ShowFlash(bullet.Target);
			AudioSoundExt.Play(BattlePoolManager.Effect.FlamerShoot);
			return new Container<IComponent>(2);
		}

		/// <summary>
		/// Points a pooled beam from start to target with RotateToCameraRay. An extra TeslaAppeared
		/// effect is spawned on an air unit target only when its model is tracked and the game
		/// speed-up is at most 1.
		/// </summary>
		private static Container<IComponent> CreateContainerTesla(Bullet bullet, BattleScene scene)
		{
			var comp = scene.GetComponent<TeslaBattleModelComponent>(bullet.ShooterUnit.Id);
			if (comp != null)
			{
				Vector3 startPos;
				Quaternion startRotation;
				float pause;
				GetStartPos(bullet, scene, true, out startPos, out startRotation, out pause);

				Transform targetModel;
				var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);


				var effect = BattlePoolManager.Effect.BulletTurretTesla;
				var go = Share.Pools.BattlePool.GetEffect(effect, 1);
				var rotate = go.GetComponent<RotateToCameraRay>();
				rotate.Run(startPos, targetPos);
				AudioSoundExt.Play(effect);

				var heroTarget = bullet.Target as BattleUnit;
				if (heroTarget != null && heroTarget.Description.IsAir() && targetModel != null && Share.Tick.SpeedUp <= 1)
				{
					const BattlePoolManager.Effect effectAppeared = BattlePoolManager.Effect.TeslaAppeared;
					var goAppeared = Share.Pools.BattlePool.GetEffect(effectAppeared, 1);
					goAppeared.transform.position = targetModel.transform.position;
				}
			}
			else
				Debug.LogError("Undefined TeslaBattleModelComponent for tesla " + bullet.ShooterUnit);

			return new Container<IComponent>(2);
		}

		/// <summary>
		/// Barrels fall straight down. The building's top bullet point is used only when it lies
		/// horizontally within √0.3 ≈ 0.55 of the start. Otherwise, and for targets that are not
		/// buildings, the barrel lands at y=0 directly below the start.
		/// </summary>
		private static Vector3 FindTargetPosForBarrel(Bullet bullet, Vector3 startPos)
		{
			Vector3 targetPos;
			var building = bullet.Target as IBuilding;
			if (building != null)
			{
				targetPos = Share.PrefabLinks.BattleEffects.BuildingBullets.GetTopBulletPos(building, startPos, bullet.Battle.Pve);
				var lenPath = targetPos - startPos;
				lenPath.y = 0;
				if (lenPath.sqrMagnitude < 0.3f)
					return targetPos;
			}
			targetPos = startPos;
			targetPos.y = 0;
			return targetPos;
		}

		/// <summary>
		/// A bullet with no target object flies to its model target point, converted to view space.
		/// </summary>
		private static Vector3 GetTargetPos(Bullet bullet, BattleScene scene, Vector3 startPos, out Transform targetModel)
		{
			var target = bullet.Target;
			if (target == null)
			{
				targetModel = null;
				return View.Model2View(bullet.TargetPos);
			}
			return GetTargetPos(target, bullet.Battle, scene, startPos, out targetModel);
		}

		/// <summary>
		/// The pause is the flash length returned by ShowFlash times 20; for example, 0.1 gives 2.
		/// With no shooter, the start is the bullet's model position with identity rotation and no
		/// pause.
		/// </summary>
		private static void GetStartPos(Bullet bullet, BattleScene scene, bool showFlash, out Vector3 startPos, out Quaternion startRotation, out float pause)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter == null)
			{
				pause = 0;
				startPos = View.Model2View(bullet.Position);
				startRotation = Quaternion.identity;
			}
			else
			{
				shoter.GetBulletWorldPosition(out startPos, out startRotation);
				if (showFlash)
					pause = shoter.ShowFlash(bullet.Target) * 20f;
				else
					pause = 0;
			}
		}

		private static ShoterComponent FindShoter(BattleScene scene, int shoterId)
		{
			return scene.GetComponent<ShoterComponent>(shoterId);
		}

		private static void DisablePrepareAttackEffect(Bullet bullet, BattleScene scene)
		{
			var shoter = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shoter != null)
				shoter.GotoNextTarget();
		}

		/// <summary>
		/// Interpolates linearly in a table sampled evenly over 0..1. For example, with 101 entries
		/// and percent 0.505, pos1 is 50 and t = (0.505-0.5)*100 = 0.5, halfway between entries 50
		/// and 51. Percent 1 returns the last entry directly, so pos1+1 never runs past the end.
		/// </summary>
		private static float MapK(float[] data, float percent)
		{
			percent = MathUtils.Clamp01(percent);
			var maxPos = data.Length - 1;
			var pos1 = (int) (percent*maxPos);
			if (pos1 == data.Length - 1)
				return data[data.Length - 1];
			return Mathf.Lerp(data[pos1], data[pos1 + 1], (percent - (float) pos1/maxPos)*maxPos);
		}

		/// <summary>
		/// Adds an arc of 20*p*(1-p) on eased progress p, which peaks 5 units above the straight
		/// line at p=0.5.
		/// </summary>
		private static Vector3 TrajectoryMortarParabola(Vector3 startPos, Vector3 targetPos, float percent)
		{
			percent = MapK(ParabolaSpeeding, percent);
			var pos = Vector3.Lerp(startPos, targetPos, percent);
			pos.y += 20f * percent * (1 - percent);
			return pos;
		}

		/// <summary>
		/// Samples the path at 2% progress and returns, in degrees, the angle between that first
		/// step and its horizontal projection, which is the shell's launch elevation.
		/// </summary>
		public static float MortarParabolaAngle(Vector3 startPos, Vector3 targetPos)
		{
			var pos = TrajectoryMortarParabola(startPos, targetPos, 0.02f);
			var dir = pos - startPos;
			return Vector3.Angle(dir, new Vector3(dir.x, 0f, dir.z));
		}

		/// <summary>
		/// The same eased parabola as the mortar's, but lower: 5*p*(1-p) peaks at 1.25.
		/// </summary>
		private static Vector3 TrajectoryArcherParabola(Vector3 startPos, Vector3 targetPos, float percent)
		{
			percent = MapK(ParabolaSpeeding, percent);
			var pos = Vector3.Lerp(startPos, targetPos, percent);
			pos.y += 5f*percent*(1f-percent);
			return pos;
		}

		/// <summary>
		/// Squaring the progress makes the rocket start slowly and speed up. Its arc 10*a*(1-a)
		/// peaks at 2.5 when a=0.5, which is p≈0.71.
		/// </summary>
		private static Vector3 TrajectoryRocket(Vector3 startPos, Vector3 targetPos, float p)
		{
			var a = p*p;
			var pos = Vector3.Lerp(startPos, targetPos, a);
			pos.y += 10f*a*(1f-a);
			return pos;
		}

		/// <summary>
		/// Splits on which axis dominates the offset. On a mostly horizontal path, the height
		/// reaches the target by p=0.625 (Mathf.Lerp clamps p*1.6) while x and z accelerate with
		/// p². Otherwise x and z arrive by p≈0.77 and the height follows p².
		/// </summary>
		private static Vector3 TrajectoryTurretAirRocket(Vector3 startPos, Vector3 targetPos, float p)
		{
			var a = p*p;
			var dif = targetPos - startPos;
			var difAbs = Mathf.Abs(dif.y);
			var pos = new Vector3();
			if (difAbs < Mathf.Abs(dif.x) || difAbs < Mathf.Abs(dif.z))
			{
				pos.y = Mathf.Lerp(startPos.y, targetPos.y, p * 1.6f);
				pos.x = Mathf.Lerp(startPos.x, targetPos.x, a);
				pos.z = Mathf.Lerp(startPos.z, targetPos.z, a);
			}
			else
			{
				pos.y = Mathf.Lerp(startPos.y, targetPos.y, a);
				pos.x = Mathf.Lerp(startPos.x, targetPos.x, p * 1.3f);
				pos.z = Mathf.Lerp(startPos.z, targetPos.z, p * 1.3f);
			}
			return pos;
		}

		/// <summary>
		/// Horizontal movement follows p³, so the trap drifts at first and rushes at the end, while
		/// the height has already reached the target at p=0.5.
		/// </summary>
		private static Vector3 TrajectoryTrapAir(Vector3 startPos, Vector3 targetPos, float p)
		{
			var a = p*p*p;
			var pos = Vector3.Lerp(startPos, targetPos, a);
			pos.y = Mathf.Lerp(startPos.y, targetPos.y, p*2); // faster
			return pos;
		}

		/// <summary>
		/// Keeps full size until 92% progress, then shrinks linearly to 0.3 at the end; for
		/// example, p=0.96 gives 0.65.
		/// </summary>
		private static Vector3 ScaleTrapAirDirect(Vector3 startPos, Vector3 targetPos, float p)
		{
			const float endScale = 0.3f;
			var scaleK = 1f;
			if (p >= 0.92f)
				scaleK = Mathf.Lerp(1, endScale, (p - 0.92f)/(1-0.92f));
			return new Vector3(scaleK, scaleK, scaleK);
		}

		/// <summary>
		/// Grows evenly from 0.2 to 0.5 over the flight; Mathf.Lerp clamps the percent.
		/// </summary>
		private static Vector3 ScaleHealerBullet(Vector3 startPos, Vector3 targetPos, float percent)
		{
			var scaleK = Mathf.Lerp(0.2f, 0.5f, percent);
			return new Vector3(scaleK, scaleK, scaleK);
		}

		/// <summary>
		/// Only building targets that have an IShakeBounce component shake; all other targets are
		/// ignored.
		/// </summary>
		private static void ShakeBuilding(Bullet bullet, BattleScene scene, float pause)
		{
			if (!(bullet.Target is IBuilding))
				return;
			var iShake = scene.GetComponent<IShakeBounce>(bullet.Target.Id);
			if (iShake != null)
				iShake.ShakeBounce(pause);
		}

		/// <summary>
		/// Gives the ticks left until the model explodes, minus 0.25, with a floor of 0.1. For
		/// example, ExplodeTick 20 at CurrentTick 15 gives 4.75, and a tick already passed gives
		/// 0.1.
		/// </summary>
		private static float LengthTick(Bullet bullet)
		{
			return Mathf.Max(0.1f, bullet.ExplodeTick - bullet.Battle.CurrentTick - 0.25f);
		}

		/// <summary>
		/// Fixes the end rotation when constructed: the start rotation turned by angle degrees
		/// about a random axis from insideUnitSphere. Rotate ignores the positions and blends by
		/// percent², so the tumble speeds up as the barrel falls.
		/// </summary>
		private class RandomBarrelRotate
		{
			private readonly Quaternion _startRotate;
			private readonly Quaternion _endRotate;

			public RandomBarrelRotate(Quaternion startRotate, float angle)
			{
				_startRotate = startRotate;
				_endRotate = startRotate * Quaternion.AngleAxis(angle, Random.insideUnitSphere);
			}

			public void Rotate(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
			{
				applyTo.rotation = Quaternion.Lerp(_startRotate, _endRotate, percent*percent);
			}
		}

	}
}
