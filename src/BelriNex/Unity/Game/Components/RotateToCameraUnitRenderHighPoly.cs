/*
 * Rotate-to-camera behaviour that, after the base Start runs, replaces its camera with the unit
 * renderer's camera.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils.Animations;
  using BelriNex.Unity.Game.Ui;

  public class RotateToCameraUnitRenderHighPoly : RotateToCamera {
    public override void Start() {
      base.Start();
      this.RotateToCam = UnitRendererHelper.RenderCamera;
    }
  }
}
