/*
 * Flame shooter that plays a particle system toward a target and scales particle size with the
 * target's distance. ShowFlash stores the target, sizes the particles and plays them, or stops
 * them when there is no target. Update follows the target: it resizes when the model position
 * changes and stops the flame once the target dies.
 */
namespace BelriNex.Unity.Game.Components {
  using BelriNex.Model.Battle;
  using UnityEngine;

  public class ShoterFlameUnity : ShoterUnityBase {
    public ParticleSystem FlameParticles;
    public float Distance2MinSize = 0.5f;
    public float MinSize2MaxSize = 1.3f;

    private global::Common.Geometry.FVector _targetPosition;
    private LiveBattleObject _target;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this._target = target;
      if (this._target != null) {
        this._targetPosition = this._target.Position;
        var viewPosition = View.Model2View(this._targetPosition);
        this.ThrowParticlesTo(viewPosition);
        this.FlameParticles.Play();
      } else {
        this.Hide();
      }
      return 0f;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      var t = this.transform;
      pos = t.position;
      rotate = t.rotation;
    }


    private void ThrowParticlesTo(Vector3 position) {
      var dist = Vector3.Distance(position, this.transform.position);
      var main = this.FlameParticles.main;
      var size = main.startSize;
      // Size grows linearly with distance. With the defaults, a distance of 4 gives a minimum of 2
      // and a maximum of 2.6.
      var minSize = dist * this.Distance2MinSize;
      var maxSize = minSize * this.MinSize2MaxSize;
      size.constantMin = minSize;
      size.constantMax = maxSize;
      // startSize is a struct copy, so the edited range has to be assigned back to the main module
      // to take effect.
      main.startSize = size;
    }


    public void Update() {
      if (this._target != null) {
        if (!this._target.Alive) {
          this._target = null;
          this.Hide();
        } else if (this._targetPosition != this._target.Position) {
          this._targetPosition = this._target.Position;
          this.ThrowParticlesTo(View.Model2View(this._targetPosition));
        }
      }
    }


    protected void Hide() {
      this.FlameParticles.Stop();
    }
  }
}
