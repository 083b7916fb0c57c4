/*
 * Dragon shooter that drives a pooled laser effect and a recoil on its own transform. ShowFlash
 * takes a laser from the battle pool and binds it to a gun point, alternating when Target2 exists,
 * then aims it at a default point. SetTarget later retargets the laser and GotoNextTarget disables
 * it. ShowExplosion forwards to the laser and schedules the recoil that Update animates. Awake
 * records the rest pose and the default target, so Target1 must be assigned.
 */
namespace BelriNex.Unity.Game.Components {
  using global::Unity.Utils;
  using UnityEngine;

  public class ShoterDragon : ShoterUnityBase {
    public float KickbackAngle = 2f;
    public float KickbackDist = 0.5f;
    public float KickbackDuration = 0.2f;

    public BattlePoolManager.Effect Effect;
    public GameObject RageEffectPrefab;

    public Transform Target1;
    public Transform Target2;

    private bool _lastUseSecondGun;
    private float _defRotateX;
    private float _defPosZ;
    private Vector3 _defTarget;
    private float _kickbackStartTime;
    private GameObject _rageEffect;

    private LaserAnimation _current;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      if (Share.Pools == null || Share.Pools.BattlePool == null) {
        Debug.LogWarning("BattlePool is null");
        return 0f;
      }

      // Skips the shot while the current laser is still preparing, so the gun alternation doesn't
      // change.
      if ((this._current != null) && this._current.InPrepareMode) {
        return 0f;
      }
      if (this.Target2 != null) {
        this._lastUseSecondGun = !this._lastUseSecondGun;
      }
      var effectGO = Share.Pools.BattlePool.GetEffect(this.Effect, 2);
      this._current = effectGO.GetComponent<LaserAnimation>();
      this._current.SetUnitGun(!this._lastUseSecondGun ? this.Target1 : this.Target2);
      // _defTarget is Target1's position in this transform's local space, captured in Awake.
      this._current.SetTarget(this.transform, this._defTarget);
      return 0;
    }


    public void SetTarget(Transform targetTransform, Vector3 worldPos) {
      if (this._current != null) {
        // With a transform, the target is passed as an offset from that transform; without one,
        // the world position is passed as is.
        this._current.SetTarget(targetTransform,
          (targetTransform != null ? worldPos - targetTransform.position : worldPos));
      }
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
      if (this._current != null) {
        this._current.Disable();
        this._current = null;
      }
    }


    public void SetRage(bool b) {
      // Returns early when the effect's presence already matches the request, so repeated calls do
      // nothing.
      if ((this._rageEffect != null) == b)
        return;

      if (b) {
        if (this.RageEffectPrefab != null) {
          this._rageEffect = Instantiate(this.RageEffectPrefab, this.transform);
        }
      } else {
        Destroy(this._rageEffect);
      }
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      var t = !this._lastUseSecondGun ? this.Target1 : this.Target2;
      pos = t.position;
      rotate = t.rotation;
    }


    public void ShowExplosion(float pause) {
      if (this._current != null) {
        this._current.ShowExplosion(pause);
      }
      // The recoil begins after the pause; Update waits until then before moving anything.
      this._kickbackStartTime = Time.time + pause;
    }


    public void Awake() {
      this._defRotateX = this.transform.localRotation.eulerAngles.x;
      this._defPosZ = this.transform.localPosition.z;
      this._defTarget = this.transform.InverseTransformPoint(this.Target1.position);
    }


    public void OnDisable() {
      this.GotoNextTarget();
      this.SetRage(false);
    }


    public void Update() {
      if ((this._kickbackStartTime > 0) && (this._kickbackStartTime < Time.time)) {
        // For example, with a duration of 0.2, 0.1 seconds after the start gives percent 0.5. Then
        // calc is 1 minus EaseOutQuad(0.5), so the offset eases from full kick back toward rest.
        // At percent 1 the start time is cleared after this final frame is applied.
        var percent = Mathf.Clamp01((Time.time - this._kickbackStartTime) / this.KickbackDuration);
        if (percent >= 1f) {
          this._kickbackStartTime = 0f;
        }
        var calc = 1f - EaseFuctions.EaseOutQuad(percent);
        {
          var angles = this.transform.localRotation.eulerAngles;
          // Only the x rotation and the z position change: each adds calc times its kick amount to
          // the rest value saved in Awake.
          angles.x = this._defRotateX + (calc * this.KickbackAngle);
          this.transform.localRotation = Quaternion.Euler(angles);
        }
        {
          var pos = this.transform.localPosition;
          pos.z = this._defPosZ + (calc * this.KickbackDist);
          this.transform.localPosition = pos;
        }
      }
    }
  }
}
