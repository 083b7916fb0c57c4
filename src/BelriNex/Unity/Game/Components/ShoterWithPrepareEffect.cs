/*
 * Shooter that shows a preparation effect object in ShowFlash, hides it in GotoNextTarget and
 * starts it hidden from Awake. ShowFlash returns PauseBeforeCreateBullet, and bullets leave this
 * transform. EffectGameObject must be assigned, since every method uses it without a check.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public class ShoterWithPrepareEffect : ShoterUnityBase {
    public GameObject EffectGameObject;
    public float PauseBeforeCreateBullet;


    public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this.EffectGameObject.SetActive(true);
      return this.PauseBeforeCreateBullet;
    }


    public override void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null) {
      this.EffectGameObject.SetActive(false);
    }


    public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
      pos = this.transform.position;
      rotate = this.transform.rotation;
    }


    public void Awake() {
      this.EffectGameObject.SetActive(false);
    }
  }
}
