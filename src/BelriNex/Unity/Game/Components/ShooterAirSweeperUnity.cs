/*
 * Flash shooter that also spins a propeller faster for a short time after each shot, and aims the
 * flash along the air controller's direction. ShowFlash turns on ExtraSpeed and sets an end time,
 * and Update clears both once that time passes. A shot fired inside the window pushes the end time
 * back.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils.Animations;
  using UnityEngine;

  public class ShooterAirSweeperUnity : ShoterFlashUnity {
    public RotateAroundAxis Prop;
    public AirSweeperControllerUnity AirController;


    public float ExtraSpeedDuration = 0.5f;
    private float _extraSpeedEndTime;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      base.ShowFlash(target);
      this.Prop.ExtraSpeed = true;
      this._extraSpeedEndTime = Time.time + this.ExtraSpeedDuration;
      // Returns zero pause whatever the base returned.
      return 0;
    }


    public void Update() {
      if ((this._extraSpeedEndTime > 0) && (Time.time > this._extraSpeedEndTime)) {
        this._extraSpeedEndTime = 0;
        this.Prop.ExtraSpeed = false;
      }
    }


    protected override void SetFlashPosition(Transform obj) {
      if (obj == null)
        return;

      obj.position = this.transform.position;
      if (this.AirController != null) {
        obj.rotation = this.AirController.MyDirection;
      }
    }
  }
}
