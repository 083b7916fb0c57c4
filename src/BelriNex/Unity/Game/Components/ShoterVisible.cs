/*
 * Shooter that activates a flash object for Duration seconds and, when RotateToTarget is set,
 * keeps it facing the target's position at the time of the shot. Awake uses this object as the
 * flash when none is set and starts it hidden. Update hides the flash once the deadline passes and
 * re-aims it each frame until then.
 */
namespace BelriNex.Unity.Game.Components {
  using BelriNex.Model.Battle;
  using UnityEngine;

  public class ShoterVisible : ShoterUnityBase {
    public GameObject Flash;
    public float Duration = 1f;
    public bool RotateToTarget;

    private float _endTime;
    private Vector3? _rotateTo;


    public void Awake() {
      if (this.Flash == null) {
        this.Flash = this.gameObject;
      }
      // When Flash defaults to this object, deactivating it also stops this component's Update
      // until ShowFlash is called again.
      this.Flash.SetActive(false);
    }


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this._endTime = Time.time + this.Duration;
      if (this.Flash != null) {
        this.Flash.SetActive(true);
      }
      if (this.RotateToTarget && (target != null)) {
        // The view position is captured once, so later movement of the target isn't followed.
        this._rotateTo = View.Model2View(target.Position);
        this.DoRotate();
      } else {
        this._rotateTo = null;
      }
      return 0;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      var t = this.transform;
      pos = t.position;
      rotate = t.rotation;
    }


    public virtual void Update() {
      if (this._endTime > 0f) {
        if (this._endTime <= Time.time) {
          this._endTime = 0f;
          this.Hide();
        } else if (this.RotateToTarget) {
          this.DoRotate();
        }
      }
    }


    private void DoRotate() {
      if (this._rotateTo.HasValue && (this.Flash != null)) {
        // The aim runs from this transform's position, not the flash's own position, to the stored
        // point.
        var p = this._rotateTo.Value - this.transform.position;
        var look = Quaternion.LookRotation(p);
        this.Flash.transform.rotation = look;
      }
    }


    protected virtual void Hide() {
      if (this.Flash != null) {
        this.Flash.SetActive(false);
      }
    }
  }
}
