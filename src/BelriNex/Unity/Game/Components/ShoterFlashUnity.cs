/*
 * Shooter that spawns a muzzle flash at one of two barrels, taking it from a pool when Awake could
 * create one and instantiating it otherwise. SetFlashPosition alternates the barrels and records
 * which one it used. GetBulletWorldPosition reads that record, so the bullet leaves the barrel
 * that flashed last. When the battle pool is used, a mass-effect limiter keyed by object and
 * prefab names can suppress the flash.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils;
  using UnityEngine;

  public class ShoterFlashUnity : ShoterUnityBase {
    public WhatPoolUsing PoolUsing;
    public GameObject CannonFlashPrefab;
    public Transform SecondGunBarrel;

    public float BulletOffsetY;
    public int CountPrepareAtPool = 2;
    public float PauseBeforeCreateBullet;
    public float SkipMassEffectDelay;
    public float SkipMassEffectRadius;

    private bool _lastUseSecondGun;
    protected PoolManager.PoolOne Pool;
    private string _effectId;


    public void Awake() {
      // Without a prefab no pool is created and Pool stays null.
      if (this.CannonFlashPrefab == null) {
        Debug.LogError("[ShoterFlashUnity] Null prefab at " + this.gameObject.FullName(), this.gameObject);
        return;
      }

      if (Share.Pools != null) {
        var pool = Share.Pools.GetPoolManager(this.PoolUsing);
        if (pool != null) {
          this.Pool = pool.CreatePool(this.CannonFlashPrefab, this.CountPrepareAtPool);
        }
      }
    }


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      // The flash is skipped only when the delay is positive, the battle pool is in use and
      // present, and the limiter refuses this id near this position. The bullet pause is still
      // returned.
      if ((this.SkipMassEffectDelay > 0)
          && (this.PoolUsing == WhatPoolUsing.Battle)
          && (Share.Pools != null)
          && (Share.Pools.BattlePool != null)
          && (!Share.Pools.BattlePool.SkipMassEffect.CanPlay(this.EffectId, this.transform.position,
                this.SkipMassEffectRadius,
                this.SkipMassEffectDelay))) {
        return this.PauseBeforeCreateBullet;
      }
      var go = this.Pool == null ? Instantiate(this.CannonFlashPrefab) : this.Pool.GetFromPool(2);
      if (go != null) {
        this.SetFlashPosition(go.transform);
      }

      return this.PauseBeforeCreateBullet;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      // Uses the barrel chosen by the latest SetFlashPosition and raises the point by
      // BulletOffsetY; for example, a barrel at y 1.2 with offset 0.3 gives 1.5.
      var t = !this._lastUseSecondGun ? this.transform : this.SecondGunBarrel;
      pos = t.position;
      pos.y += this.BulletOffsetY;
      rotate = t.rotation;
    }


    protected virtual void SetFlashPosition(Transform obj) {
      Transform t;
      // Toggles between the main transform and SecondGunBarrel. Without a second barrel the flag
      // stays false, so the main transform is used every time.
      if (!this._lastUseSecondGun) {
        if (this.SecondGunBarrel != null) {
          this._lastUseSecondGun = true;
          t = this.SecondGunBarrel;
        } else {
          t = this.transform;
        }
      } else {
        this._lastUseSecondGun = false;
        t = this.transform;
      }

      obj.position = t.position;
      obj.rotation = t.rotation;
    }


    private string EffectId
    {
      get
      {
        // The id is built once and cached, so later renames don't change it.
        if (this._effectId == null) {
          this._effectId = this.name + (this.CannonFlashPrefab == null ? "<null>" : this.CannonFlashPrefab.name);
        }
        return this._effectId;
      }
    }
  }
}
