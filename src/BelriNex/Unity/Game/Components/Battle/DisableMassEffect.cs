/*
 * Each time the object is enabled, asks the battle pool's SkipMassEffect whether EffectId may play
 * here. If it may not, Target is deactivated; otherwise Target is activated. Without pools, Target
 * is activated; a missing EffectId logs a warning and leaves Target untouched.
 */
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle {
    public class DisableMassEffect : MonoBehaviour {
        public string EffectId;
        public GameObject Target;
    
        /// <summary>
        /// These values take effect only if this call is the first for the id, because
        /// SkipMassEffect keeps the settings it was first given.
        /// </summary>
        public float LocalDistance = 0.2f;
        public float LocalPause = 0.2f;

        public void OnEnable() {
            if (string.IsNullOrEmpty(EffectId)) {
                UnityEngine.Debug.LogWarning("Undefined EffectId at " + this.gameObject.FullName(), this.gameObject);
                return;
            }
            var check = Share.Pools != null && Share.Pools.BattlePool != null && !Share.Pools.BattlePool.SkipMassEffect.CanPlay(EffectId, transform.position, LocalDistance, LocalPause);
            Target.SetActive(!check);
        }
    }
}
