/*
 * Rocket shooter with up to two visible rocket bodies that hide when fired and reappear after
 * ReloadTime. ShowFlash alternates between the bodies when RocketBody2 exists.
 * GetBulletWorldPosition reads the same flag, so right after the second body fires the bullet
 * leaves FirePos2.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public class ShoterRocketUnity : ShoterUnityBase {
    public float ReloadTime = 0.5f;
    public GameObject RocketBody;
    public GameObject RocketBody2;
    public Transform FirePos2;

    private float _timeOn;
    private float _timeOn2;
    private bool _useSecond;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      // With both bodies, calls fire second, first, second; without RocketBody2, every call uses
      // the first body.
      if (!this._useSecond && (this.RocketBody2 != null)) {
        this._useSecond = true;
        this.RocketBody2.SetActive(false);
        this._timeOn2 = Time.time + this.ReloadTime;
      } else {
        this._useSecond = false;
        if (this.RocketBody != null) {
          this.RocketBody.SetActive(false);
        }
        this._timeOn = Time.time + this.ReloadTime;
      }
      return 0f;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      // FirePos2 must be set whenever RocketBody2 is, because it is read after the second body
      // fires.
      pos = !this._useSecond ? this.transform.position : this.FirePos2.position;
      rotate = !this._useSecond ? this.transform.rotation : this.FirePos2.rotation;
    }


    public void Update() {
      // Each body has its own timer, where zero means nothing pending, so both bodies can be
      // reloading at the same time.
      if ((this._timeOn > 0f) && (this._timeOn <= Time.time)) {
        this._timeOn = 0f;
        if (this.RocketBody != null) {
          this.RocketBody.SetActive(true);
        }
      }
      if ((this._timeOn2 > 0f) && (this._timeOn2 <= Time.time)) {
        this._timeOn2 = 0f;
        if (this.RocketBody2 != null) {
          this.RocketBody2.SetActive(true);
        }
      }
    }
  }
}
