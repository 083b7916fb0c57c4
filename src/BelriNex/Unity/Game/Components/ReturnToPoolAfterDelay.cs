/*
 * Returns its object to the parent pool a fixed delay after it is enabled. OnEnable sets a
 * deadline only when none is pending, and OnDisable and Destroy clear it. Update calls Destroy
 * once the deadline passes while the object is active. Without SetParentPool, Destroy only clears
 * the deadline.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils;
  using UnityEngine;

  public class ReturnToPoolAfterDelay : MonoBehaviour, PoolManager.IEffectWithAutoReturn {
    private PoolManager _pool;
    protected float ReturnTime;
    public float Delay = 1f;


    public void SetParentPool(PoolManager pool) {
      this._pool = pool;
    }


    public void Destroy() {
      this.ReturnTime = 0f;
      if (this._pool != null) {
        this._pool.ReturnToPool(this.gameObject, true);
      }
    }


    public virtual void OnEnable() {
      if (this.ReturnTime <= 0f) {
        this.ReturnTime = Time.time + this.Delay;
      }
    }


    public virtual void OnDisable() {
      this.ReturnTime = 0;
    }


    public virtual void Update() {
      if (this.ReturnTime > 0 && Time.time > this.ReturnTime && this.gameObject.activeSelf) {
        this.Destroy();
      }
    }
  }
}
