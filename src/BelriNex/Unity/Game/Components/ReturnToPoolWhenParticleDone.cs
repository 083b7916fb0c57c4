/*
 * Variant of the particle-finish destroy behaviour that returns the object to a pool instead of
 * destroying it. When SetParentPool supplied a pool, DoDestroy restarts the particle helper's
 * particles and then returns the object. Without a pool, it logs a warning and falls back to the
 * base destroy.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils;

  public class ReturnToPoolWhenParticleDone : DestroyWhenParticleDone, PoolManager.IEffectWithAutoReturn {
    private PoolManager _pool;


    public void SetParentPool(PoolManager pool) {
      this._pool = pool;
    }


    protected override void DoDestroy() {
      if (this._pool != null) {
        this.ParticlesWait.RestartParticles();
        this._pool.ReturnToPool(this.gameObject, true);
      } else {
        UnityEngine.Debug.LogWarning("ReturnToPoolWhenParticleDone but pool is null. " + this.gameObject.FullName(),
                                     this.gameObject);
        base.DoDestroy();
      }
    }
  }
}
