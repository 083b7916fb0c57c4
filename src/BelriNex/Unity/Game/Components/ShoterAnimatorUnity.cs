/*
 * Shooter that plays an attack on an Animator through a trigger, boolean or integer parameter,
 * checked in that order by which name is set. Start finds the animator and hashes the names;
 * before Start has run, ShowFlash and GotoNextTarget do nothing. ShowFlash is throttled by
 * AnimationDuration, and GotoNextTarget resets the boolean or integer. Bullet positions alternate
 * between this transform and SecondBulletPos.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public class ShoterAnimatorUnity : ShoterUnityBase {
    public Animator Animator;
    public string AttackAnimTriggerName;
    public string AttackAnimBooleanName;
    public string AttackAnimIntegerName;
    public int AttackIntegerMax;
    public float AnimationDuration;

    public Transform SecondBulletPos;

    private int _attackAnimTriggerId;
    private int _attackAnimBooleanId;
    private int _attackAnimIntegerId;
    private bool _useSecondBulletPos;

    private bool _inited;

    protected float LastFlashAnimationStartTime;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      // A new animation starts only after the previous one's duration has passed. For example,
      // with a duration of 0.8 and a last start at 10.0, calls before 10.8 change nothing but
      // still return 0.8.
      if (this._inited && Time.time >= this.LastFlashAnimationStartTime + this.AnimationDuration) {
        this.LastFlashAnimationStartTime = Time.time;

        if (!string.IsNullOrEmpty(this.AttackAnimTriggerName)) {
          this.Animator.SetTrigger(this._attackAnimTriggerId);
        } else if (!string.IsNullOrEmpty(this.AttackAnimBooleanName)) {
          this.Animator.SetBool(this._attackAnimBooleanId, true);
        } else if (!string.IsNullOrEmpty(this.AttackAnimIntegerName)) {
          // The int overload of Random.Range excludes its upper bound, so this picks 1 through
          // AttackIntegerMax and leaves 0 for the reset in GotoNextTarget.
          var rand = UnityEngine.Random.Range(1, this.AttackIntegerMax + 1);
          this.Animator.SetInteger(this._attackAnimIntegerId, rand);
        }
      }
      return this.AnimationDuration;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
      if (!this._inited)
        return;
      // Only boolean and integer parameters are cleared here, in the same priority order as
      // ShowFlash except that a trigger name doesn't stop the boolean from being reset.
      if (!string.IsNullOrEmpty(this.AttackAnimBooleanName)) {
        this.Animator.SetBool(this._attackAnimBooleanId, false);
      } else if (!string.IsNullOrEmpty(this.AttackAnimIntegerName)) {
        this.Animator.SetInteger(this._attackAnimIntegerId, 0);
      }
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      // Alternates the spawn point: a call that uses the main transform arms the second point when
      // one exists, and the next call uses it and disarms it. With SecondBulletPos set, calls give
      // main, second, main, second.
      if (this._useSecondBulletPos) {
        pos = this.SecondBulletPos.position;
        rotate = this.SecondBulletPos.rotation;
        this._useSecondBulletPos = false;
      } else {
        pos = this.transform.position;
        rotate = this.transform.rotation;
        if (this.SecondBulletPos != null) {
          this._useSecondBulletPos = true;
        }
      }
    }


    public void Start() {
      if (this.Animator == null) {
        this.Animator = this.GetComponent<Animator>();
      }

      if (!string.IsNullOrEmpty(this.AttackAnimTriggerName)) {
        this._attackAnimTriggerId = Animator.StringToHash(this.AttackAnimTriggerName);
      }
      if (!string.IsNullOrEmpty(this.AttackAnimBooleanName)) {
        this._attackAnimBooleanId = Animator.StringToHash(this.AttackAnimBooleanName);
      }
      if (!string.IsNullOrEmpty(this.AttackAnimIntegerName)) {
        this._attackAnimIntegerId = Animator.StringToHash(this.AttackAnimIntegerName);
      }

      this._inited = true;
    }
  }
}
