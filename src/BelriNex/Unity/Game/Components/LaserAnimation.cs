/*
 * Drives a pooled laser beam that follows a gun toward a target during a prepare window and can
 * spawn an explosion effect after a pause. The window is measured from a start time derived from
 * the base class's ReturnTime and Delay. During the window, Update keeps the beam anchored at the
 * gun, aimed and rescaled. ShowExplosion schedules the effect, Update fires it once, and then the
 * base update runs.
 */
using UnityEngine;
using BelriNex;

namespace BelriNex.Unity.Game.Components
{
  public class LaserAnimation : ReturnToPoolAfterDelay
  {
    public bool Explosed { get; private set; }
    public bool InPrepareMode
    {
      get
      {
        // Subtracting Delay from ReturnTime recovers the start time. With Delay 1, ReturnTime 11
        // and PrepareDuration 0.3, prepare mode lasts until time 10.3.
        float acceleratedStartTime = ReturnTime - Delay;
        return (acceleratedStartTime + PrepareDuration > Time.time);
      }
    }
    public float PrepareDuration = 0;
    public Transform TargetPivot;
    public BattlePoolManager.Effect ExplosionEffect;

    Transform _unitTransform;
    Transform _targetTransform;
    Vector3 _targetLocalPos;
    float _explosionTime;

    public void SetUnitGun(Transform t)
    {
      _unitTransform = t;
    }

    public void SetTarget(Transform t, Vector3 localPos)
    {
      _targetTransform = t;
      _targetLocalPos = localPos;
    }

    /// <summary>
    /// With no transform, TargetPos treats this position as a world point.
    /// </summary>
    public void SetTarget(Vector3 worldPos)
    {
      SetTarget(null, worldPos);
    }

    public void ShowExplosion(float pause)
    {
      // Schedules only when an effect is configured and nothing is pending, so repeated calls keep
      // the first time.
      if (ExplosionEffect != BattlePoolManager.Effect.Undefined && _explosionTime <= 0)
        _explosionTime = Time.time + pause;
    }

    public void Disable()
    {
      // Outside the prepare window the call is ignored.
      if (InPrepareMode)
      {
        _explosionTime = 0;
        Destroy();
      }
    }

    public override void OnEnable()
    {
      base.OnEnable();
      _explosionTime = 0;
      Explosed = false;
    }

    public override void Update()
    {
      if (InPrepareMode && _unitTransform != null)
      {
        var startPos = _unitTransform.position;
        transform.position = startPos;
        var dir = TargetPos - startPos;
        transform.rotation = Quaternion.LookRotation(dir);
        if (TargetPivot != null)
        {
          var fullScaleDir = TargetPivot.position - startPos;
          // This is the ratio of the current target distance to the pivot distance. Changes within
          // 10 percent are skipped, so 5 against 4 multiplies the current scale by 1.25.
          var scale = dir.magnitude / fullScaleDir.magnitude;
          if (Mathf.Abs(scale - 1) > 0.1f)
          {
            var s = transform.localScale;
            transform.localScale = s * scale;
          }
        }
      }

      if (_explosionTime > 0 && Time.time >= _explosionTime)
      {
        _explosionTime = 0;
        Explosed = true;
        if (Share.Pools != null && Share.Pools.BattlePool != null)
        {
          var eff = Share.Pools.BattlePool.GetEffect(ExplosionEffect, 2);
          eff.transform.position = TargetPos;
          // The effect faces from the target back toward the beam.
          eff.transform.rotation = Quaternion.LookRotation(transform.position - TargetPos);
        }
      }

      base.Update();
    }

    Vector3 TargetPos
    {
      get
      {
        return _targetTransform == null ? _targetLocalPos : _targetTransform.TransformPoint(_targetLocalPos);
      }
    }
  }
}
