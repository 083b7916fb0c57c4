/*
 * Healer shooter that shows an effect for at most MaxEffectTime and turns an eye toward its target
 * on the horizontal plane. ShowFlash enables the effect and sets the deadline. GotoNextTarget
 * hides the effect, clears the deadline and stores the given target. Update calls GotoNextTarget
 * with null once the deadline passes, which also stops the eye from turning.
 */
namespace BelriNex.Unity.Game.Components {
  using BelriNex.Model.Battle;
  using UnityEngine;

  public class ShoterHealerUnity : ShoterUnityBase {
    public GameObject EffectBody;
    public Transform Eye;
    public float MaxEffectTime = 1.5f;
    public float RotateEyeSpeed = 180f;
    public bool EyeInversedDirection;

    private LiveBattleObject _target;
    private float _endEffectTime;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this._target = target;
      if (this.EffectBody != null) {
        this.EffectBody.SetActive(true);
      }
      this._endEffectTime = Time.time + this.MaxEffectTime;
      return 0f;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this._target = target;
      if (this.EffectBody != null) {
        this.EffectBody.SetActive(false);
      }
      this._endEffectTime = 0;
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      var t = this.transform;
      pos = t.position;
      rotate = t.rotation;
    }


    public void Awake() {
      if (this.EffectBody != null) {
        this.EffectBody.SetActive(false);
      }
    }


    public void Update() {
      if (this._target != null) {
        // With EyeInversedDirection the vector points from the target to the eye, so the eye turns
        // away from the target instead of toward it.
        var eyePos = this.EyeInversedDirection
          ? (this.Eye.position - View.Model2View(this._target.Position))
          : (View.Model2View(this._target.Position) - this.Eye.position);
        var localToEye = this.Eye.transform.parent.InverseTransformDirection(eyePos);
        // Zeroing y limits the turn to a yaw in the parent's space. RotateTowards caps it at
        // RotateEyeSpeed degrees per second, so 180 at 60 frames per second gives 3 degrees a
        // frame.
        localToEye.y = 0;
        this.Eye.localRotation = Quaternion.RotateTowards(this.Eye.localRotation, Quaternion.LookRotation(localToEye),
          this.RotateEyeSpeed * Time.deltaTime);
      }

      if ((this._endEffectTime > 0f) && (this._endEffectTime <= Time.time)) {
        this.GotoNextTarget(null);
      }
    }
  }
}
