/*
 * Turns a cannon toward the current target around the vertical axis at a capped angular speed, on
 * top of the base flash and kickback. SetTarget, ShowFlash and GotoNextTarget all set the target.
 * Without a target, the cannon turns back to local forward.
 */
using UnityEngine;
using BelriNex.Model.Battle;
using BelriNex.Unity;

namespace BelriNex.Unity.Game.Components
{
  public class LetankAnimatorUnity : ShoterFlashUnityWithKickBack
  {
    public Transform CannonRotate;
    public bool InversedDirection;
    public float RotateSpeed = 180f;

    public void SetTarget(LiveBattleObject target)
    {
      _target = target;
    }

    LiveBattleObject _target;

    public override float ShowFlash(LiveBattleObject target = null)
    {
      _target = target;
      return base.ShowFlash(target);
    }

    public override void GotoNextTarget(LiveBattleObject target = null)
    {
      _target = target;
    }

    public override void Update()
    {
      base.Update();
      // The direction is expressed in the cannon parent's space and flattened to y = 0, so only
      // yaw changes. InversedDirection points the cannon away from the target.
      var forwardTo = _target == null ? new Vector3(0, 0, 1) : CannonRotate.parent.InverseTransformDirection(
        InversedDirection ? CannonRotate.position - View.Model2View(_target.Position) : View.Model2View(_target.Position) - CannonRotate.position);
      forwardTo.y = 0;

      // The cap is 180 degrees per second with a target and 54 without, so the return to forward
      // is slower.
      var maxDelta = RotateSpeed * (_target == null ? 0.3f : 1.0f);
      CannonRotate.localRotation = Quaternion.RotateTowards(
        CannonRotate.localRotation, Quaternion.LookRotation(forwardTo), maxDelta * Time.deltaTime);
    }
  }
}
