/*
 * Stops particle emission on request and reports when every child system has finished. DoRemove
 * runs only once and turns off emission on all child systems. After that, Update checks the
 * systems each frame and sets RemoveDone once none is still alive.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public class RemovableParticles : MonoBehaviour, IRemovableModel {
    private ParticleSystem[] _particles;
    private bool _doRemove;


    public void DoRemove() {
      if (this._doRemove)
        return;
      this._doRemove = true;
      if (this._particles == null)
        this._particles = this.GetComponentsInChildren<ParticleSystem>();
      foreach (var ps in this._particles) {
        var emission = ps.emission;
        emission.enabled = false;
      }
    }


    public bool RemoveDone { get; private set; }


    public void Update() {
      if (!this._doRemove)
        return;

      var hasAlive = false;
      foreach (var ps in this._particles) {
        // A system counts as finished only when it is dead or empty and its time has passed the
        // constant start delay, so a system still waiting out its delay keeps removal pending.
        if ((!ps.IsAlive(false) || ps.particleCount <= 0) && ps.time > ps.main.startDelay.constant)
          continue;

        hasAlive = true;
        break;
      }

      if (!hasAlive) {
        this.RemoveDone = true;
      }
    }
  }
}
