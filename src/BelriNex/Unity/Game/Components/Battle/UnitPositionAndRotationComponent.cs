/*
 * Places and orients a battle unit's model each frame by interpolating between the view positions
 * of the unit's previous and current model tick. Tick runs once per model tick and refreshes those
 * two positions and the yaw target. Update runs each frame: it lerps by tick progress, lets
 * PatchHeight replace the height, and turns toward CalcNextRotation, which layers pitch, bank and
 * wiggle over the yaw. Engine sound starts and stops as the two tick positions start or stop
 * differing, and Destroy stops a sound still playing.
 */
using System;
using UnityEngine;
using Common.Geometry;
using static BelriNex.Unity.Game.ConfigGraphics;
using static BelriNex.Unity.Game.Share;
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitPositionAndRotationComponent : ITickComponent
	{
		protected const float WiggleSpeed = 1f;
		protected const float TreeMaxHeight = 2f;

		protected readonly IUnit Unit;
		protected readonly Transform ModelTransform;
		protected readonly BattleUnitConfig Config;
        protected readonly float FlyHeight;
	    protected bool _haveRotateWiggle;
	    protected bool _havePitch;
	    protected float _wiggleTime;
        			
        protected Vector3 NextPosition, PrevPosition;
	    /// <summary>
	    /// Yaw-only target rotation; pitch, bank and wiggle are layered on top of it each frame.
	    /// </summary>
	    protected Quaternion _nextRotation;
	    /// <summary>
	    /// Counts Update calls so the first three snap the model to its rotation instead of
	    /// turning.
	    /// </summary>
	    private int _updates;
	    private readonly BattleScene _scene;
	    private bool _targetIconInited;
	    private Vector3 _lookDirection;
	    private bool _engineSoundActive;
	    protected float Pitch;
	    private readonly float _maxPitchInverse;
	    private bool _pitchUpAfterBraking;
        protected readonly bool CanWallJump;
        private float _currentWallJumpHeight;
	    private readonly int _unitId = -1;

		public UnitPositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit)
		{
		    _scene = scene;
			Unit = unit;
			ModelTransform = obj.transform;
			Config = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);
			// Each unit gets its own random cruise height within the config range.
			FlyHeight = UnityEngine.Random.Range(Config.MinY, Config.MaxY);

		    // Random phase in 0..2π keeps units of the same kind from wiggling in step.
		    _wiggleTime = UnityEngine.Random.value * 2 * Mathf.PI;
		    _haveRotateWiggle = !(Config.WiggleRotX == 0 && Config.WiggleRotZ == 0);
		    _havePitch = Config.JetMaxPitchAngle != 0;
		    // Braking swing target is three quarters of the max pitch, reversed; for example 20
		    // gives -15.
		    _maxPitchInverse = -Config.JetMaxPitchAngle * 0.75f;

			NextPosition = PrevPosition = View.Model2View(Unit.Position);
			ModelTransform.position = NextPosition;

			var lookVec = unit.TargetPoint - unit.Position;

			// Falls back to a diagonal facing when the unit stands on its target point, since
			// LookRotation needs a nonzero vector.
			if (lookVec == FVector.Zero)
				lookVec = FVector.One;

			_lookDirection = new Vector3(lookVec.X.ToFloat(), 0, lookVec.Y.ToFloat());
			_lookDirection.Normalize();

			ModelTransform.rotation = _nextRotation = Quaternion.LookRotation(_lookDirection);
		    _updates = 0;

		    var unitModel = unit as BattleUnit;
		    if (unitModel != null)
		        _unitId = unitModel.Id;
            // Wall jumping applies only to defender units whose config enables it.
            CanWallJump = Config.JumpWall && unitModel != null && unitModel.Type == BattleObjectType.DefenderUnit;
        }

		#region IComponent implementation

		public void Update()
		{
            // Moving means the two tick positions differ; the sound is toggled only when that
            // state changes, so play and stop are not repeated each frame.
            if (_engineSoundActive != (NextPosition != PrevPosition))
            {
                if (_engineSoundActive)
                    Share.SoundManager.StopUnitMovementSound(Unit.Description.Id, _unitId);
                else 
                    Share.SoundManager.PlayUnitMovementSound(Unit.Description.Id, _unitId, Unit.Position, true);
                _engineSoundActive = !_engineSoundActive;
            }
            // At tick progress 0.5 the model sits halfway between the two tick positions.
            var nextPos = Vector3.Lerp(PrevPosition, NextPosition, Share.Tick.CurrentTickProgress);
            ModelTransform.position = PatchHeight(nextPos);

		    var nextRot = CalcNextRotation();
            // Turn rate is RotateSpeed degrees per second, except that a 10000-degree step in the
            // first three frames snaps straight to the target.
            ModelTransform.rotation = Quaternion.RotateTowards(ModelTransform.rotation, nextRot, _updates >= 3 ? Config.RotateSpeed * Time.deltaTime : 10000f);
		    _updates++;
		}

	    protected Quaternion CalcNextRotation()
	    {
            // Advances the phase also used by PatchHeight, so this must run once per frame.
            _wiggleTime += Time.deltaTime;

	        var next = _nextRotation;

	        if (_havePitch)
	        {
                // rotation X (pitch)
                UpdatePitch();
                next *= Quaternion.Euler(Pitch, 0, 0);
	        }

            // rotation Y (yaw) is basic rotation to look direction

            if (!Config.Bank.Equals(0))
                // rotation Z (roll)
            {
                var rot = _nextRotation.eulerAngles;
                var curRot = ModelTransform.rotation.eulerAngles;
                const float tsh = 4f;

                // Banks while the model still lags its target yaw by more than 4 degrees; target
                // 90 and current 80 give d = 10, rolling by -Bank.
                var d = rot.y - curRot.y;
                if (d > tsh)
                {
                    next *= Quaternion.Euler(0, 0, -Config.Bank);
                }
                else if (d < -tsh)
                {
                    next *= Quaternion.Euler(0, 0, Config.Bank);
                }
            }
            if (_haveRotateWiggle)
            {
                // Slightly different frequencies on X (0.9) and Z (1.1) keep the two sways from
                // lining up.
                next *= Quaternion.Euler(Config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f), 0, Config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
            }
	        return next;
	    }

	    /// <summary>
	    /// Tilts toward JetMaxPitchAngle while moving; after stopping, swings fast to the reversed
	    /// braking angle, then eases back to 0.
	    /// </summary>
	    protected virtual void UpdatePitch()
	    {
            if ((View.Model2View(Unit.Position) - PrevPosition).sqrMagnitude > 0.0001f)
            {
                _pitchUpAfterBraking = false;
                Pitch = Mathf.MoveTowardsAngle(Pitch, Config.JetMaxPitchAngle, Config.JetPitchSpeed*Time.deltaTime); 
            }
            else if (_pitchUpAfterBraking || _maxPitchInverse < 0 && Pitch <= _maxPitchInverse || _maxPitchInverse > 0 && Pitch >= _maxPitchInverse)
            {
                // Once the braking angle is reached, this flag holds until movement resumes, so
                // the pitch keeps returning to 0 instead of swinging again.
                _pitchUpAfterBraking = true;
                Pitch = Mathf.MoveTowardsAngle(Pitch, 0, Config.JetPitchSpeed * Time.deltaTime); 
            }
            else
            {
                // The braking swing runs at three times the normal pitch speed.
                Pitch = Mathf.MoveTowardsAngle(Pitch, _maxPitchInverse, Config.JetPitchSpeed * 3 * Time.deltaTime);
            }
	    }

	    public void Tick()
        {
            if (!_targetIconInited)
                ShowTargetIcon();

            PrevPosition = View.Model2View(Unit.PrevPosition);
            NextPosition = View.Model2View(Unit.Position);

            if (Config.RotateSpeed > 0)
            {
                // Faces its movement when a subclass overrides LookToMove, otherwise the target
                // point; height is dropped so only the yaw changes.
                var v = LookToMove() ? NextPosition - PrevPosition : View.Model2View(Unit.TargetPoint) - PrevPosition;
	            v.y = 0;
                v.Normalize();

                // Skips zero vectors and turns under about 3.6 degrees (cosine 0.998), so small
                // jitter does not reset the yaw target.
                if (v.sqrMagnitude > 0.0001f && Vector3.Dot(v, _lookDirection) <= 0.998f)
                {
                    _lookDirection = v;
                    _nextRotation = Quaternion.LookRotation(_lookDirection);
                }
            }
		}

		private void ShowTargetIcon()
		{
		    // Assumes Unit is a BattleUnit; the cast throws otherwise.
		    var unitModel = (BattleUnit) Unit;
		    if (unitModel.HighlightTarget == 0)
		        return;

		    // Marked done once a target exists, even if no icon is created below, so it is retried
		    // only while the target is 0.
		    _targetIconInited = true;
            var id = unitModel.HighlightTarget;

            // True only when no icon timer exists for the building yet; otherwise the existing
            // icon's timer is extended instead.
            if (id != 0 && UnitTargetComponent.CheckCreateTargetAt(id))
			{
                var comp = _scene.GetComponent<I3DModelComponent>(id);
			    if (comp != null)
			    {
			        _scene.SetLastTarget(id);
			        _scene.AddComponent(id, new UnitTargetComponent(id, comp.Root, Share.Pools.BattlePool.GetPooledObject(BattlePoolManager.Effect.UnitTargetIcon, 4)));
			    }
			}
		}

        #endregion

        #region Virtual methods

	    protected virtual Vector3 PatchHeight(Vector3 pos)
	    {
            // Ignores the interpolated y: cruise height plus wall-jump lift plus a sine bob
            // sharing the rotation wiggle's phase.
            pos.y = FlyHeight + JumpWallHeight + Config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
	        return pos;
	    }

        protected float JumpWallHeight
        {
            get
            {
                if (!CanWallJump)
                    return 0;
                var battleUnit = (BattleUnit) Unit;
                // Each read moves the lift toward 0.55 at 2 per second while on a wall (about 0.28
                // s), or back to 0 at 0.6 per second (about 0.92 s), so read it once per frame.
                return _currentWallJumpHeight = battleUnit.OnWall
                    ? Mathf.MoveTowards(_currentWallJumpHeight, 0.55f, 2 * Time.deltaTime)
                    : Mathf.MoveTowards(_currentWallJumpHeight, 0, 0.6f * Time.deltaTime);
            }
        }

        protected virtual bool LookToMove()
	    {
	        return false;
	    }

		public virtual void Destroy()
		{
            if (_engineSoundActive)
                Share.SoundManager.StopUnitMovementSound(Unit.Description.Id, _unitId);
		}

		#endregion
	}
}
