/*
 * Abstract contract for shooter views: show a shot and return a float that the subclasses here use
 * as the bullet pause or zero, switch targets, and report where a bullet spawns.
 */
namespace BelriNex.Unity.Game.Components {
  using UnityEngine;

  public abstract class ShoterUnityBase : MonoBehaviour {
    public abstract float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null);

    public abstract void GotoNextTarget(BelriNex.Model.Battle.LiveBattleObject target = null);

    public abstract void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate);
  }
}
