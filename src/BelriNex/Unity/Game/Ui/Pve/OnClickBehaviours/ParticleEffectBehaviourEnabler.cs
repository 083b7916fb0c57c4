/*
 * A click spawns EffectPrefab, at most once per Duration seconds, from the PvE pool when one
 * exists and by Instantiate otherwise. The effect is placed at this object's position, or at the
 * clicked collider's bounds centre, and takes this object's rotation.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class ParticleEffectBehaviourEnabler : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public float Duration = 1f;

        public GameObject EffectPrefab;

        public GameObject Target;

        public bool UseColliderCenter;

        /// <summary>
        /// Time.time of the last spawn; it starts at 0, so clicks in the first Duration seconds of
        /// play are ignored.
        /// </summary>
        private float _lastTime;
        #endregion

        #region New
        public void Run(Collider targetCollider)
        {
            // Cooldown check: with Duration 1 and a spawn at 10.0, a click at 10.5 is dropped and
            // one at 11.0 spawns.
            if ((Target != null && !Target.activeSelf) || Time.time - _lastTime < Duration || EffectPrefab == null)
            {
                return;
            }
            _lastTime = Time.time;
            var poolsExist = Share.Pools != null && Share.Pools.PvePool != null;
            var effect = (!poolsExist) ?
                Instantiate(EffectPrefab) :
                Share.Pools.PvePool.GetFromPool(EffectPrefab, 1);
            // UseColliderCenter requires a non-null targetCollider.
            effect.transform.position = (!UseColliderCenter) ? transform.position : targetCollider.bounds.center;
            effect.transform.rotation = transform.rotation;
        }

        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
