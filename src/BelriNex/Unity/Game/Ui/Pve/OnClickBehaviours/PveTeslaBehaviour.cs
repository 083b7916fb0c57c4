/*
 * A click spawns one ray effect per entry in TargetPositions, then blocks further clicks for
 * Duration seconds. Each ray gets world-space start and end points, both converted from local
 * offsets, through its RotateToCameraRay component when the ray has one. Rays come from the PvE
 * pool when one exists and from Instantiate otherwise.
 */
using UnityEngine;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveTeslaBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public float Duration = 0.3f;
        public Vector3 EmitterPosition;
        public Vector3[] TargetPositions;

        public GameObject RayPrefab;

        /// <summary>
        /// Measured in realtimeSinceStartup, so the cooldown ignores Time.timeScale.
        /// </summary>
        private float _disabledTill;

        #endregion

        public void Run(Collider targetCollider = null)
        {
            // With Duration 0.3 and a run at 5.0, clicks are ignored up to and including 5.3.
            if (Time.realtimeSinceStartup <= _disabledTill)
            {
                return;
            }

            _disabledTill = Time.realtimeSinceStartup + Duration;
            for (int i = 0; i < TargetPositions.Length; i++)
            {
                CreateEffect(i);
            }
        }

        private void CreateEffect(int targetIndex)
        {
            // EmitterPosition and each target are local offsets turned into world points, so the
            // rays follow this object's transform.
            Vector3 emitterPos = transform.TransformPoint(EmitterPosition);
            Vector3 target = transform.TransformPoint(TargetPositions[targetIndex]);

            GameObject effect = null;
            if (Share.Pools != null && Share.Pools.PvePool != null)
            {
                effect = Share.Pools.PvePool.GetFromPool(RayPrefab, TargetPositions.Length);
            }
            else
            {
                effect = Instantiate(RayPrefab);
            }

            // A ray without this component is spawned but gets no endpoints.
            var rotate = effect.GetComponent<RotateToCameraRay>();
            if (rotate != null)
            {
                rotate.Run(emitterPos, target);
            }
        }

        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
