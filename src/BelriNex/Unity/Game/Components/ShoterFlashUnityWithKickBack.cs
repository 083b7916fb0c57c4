/*
 * Flash shooter that also recoils a child object: each shot moves it back over KickBackDuration,
 * then returns it over KickForwardDuration. Start turns this transform's backward direction into
 * the child's parent space, so the recoil follows the shooter's facing whatever the hierarchy.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public class ShoterFlashUnityWithKickBack : ShoterFlashUnity {
    public Transform KickBackObject;
    public float KickBackDistance = -0.1f;
    public float KickBackDuration = 0.05f;
    public float KickForwardDuration = 0.3f;

    private Vector3 _defOffset;
    private Vector3 _startOffset;
    private float _startTime;


    public void Start() {
      if (this.KickBackObject != null) {
        this._defOffset = this.KickBackObject.localPosition;
        // Vector3.back is scaled by KickBackDistance, so with the default of -0.1 the offset
        // points along local forward by 0.1.
        var delta = this.transform.TransformDirection(Vector3.back * this.KickBackDistance);
        delta = this.KickBackObject.parent.InverseTransformDirection(delta);
        this._startOffset = this._defOffset + delta;
      }
    }


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this._startTime = Time.time;
      return base.ShowFlash(target);
    }


    public virtual void Update() {
      // A _startTime of zero means idle. With the defaults, 0.025 seconds after a shot the object
      // is halfway back, and at 0.2 seconds it is halfway home, since (0.2 - 0.05) / 0.3 = 0.5.
      if (this._startTime > 0f && this.KickBackObject != null) {
        var t = Time.time - this._startTime;
        float percent;
        if (t <= this.KickBackDuration) {
          percent = t / this.KickBackDuration;
          this.KickBackObject.localPosition = Vector3.Lerp(this._defOffset,
            this._startOffset, percent);
        } else {
          percent = (t - this.KickBackDuration) / this.KickForwardDuration;
          if (percent >= 1f) {
            this._startTime = 0f;
            percent = 1f;
          }
          this.KickBackObject.localPosition = Vector3.Lerp(this._startOffset,
            this._defOffset, percent);
        }
      }
    }
  }
}
