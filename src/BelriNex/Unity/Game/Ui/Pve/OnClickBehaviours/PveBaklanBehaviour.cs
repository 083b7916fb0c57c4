/*
 * A click on the sitting bird swaps it for the flying copy, placed at its recorded start position
 * with the sitting bird's rotation. It also plays the quacking sound and spawns a feather effect
 * from the pool when a pool exists. PveBaklanFlying then moves the flying copy and hides it once
 * it is off screen.
 */
using BelriNex.Unity.Game.Audio;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveBaklanBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public GameObject BaklanSitting;
        public GameObject BaklanFlying;

        /// <summary>
        /// Local start position of the flying bird, recorded in Start so that every flight begins
        /// from the same place.
        /// </summary>
        private Vector3 _baklanFlyingDefaultPosition;
        #endregion

        #region Implement IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Start()
        {
            _baklanFlyingDefaultPosition = BaklanFlying.transform.localPosition;
        }

        public void Run(Collider targetCollider)
        {
            // One flight per sitting state; this class has no code that reactivates the sitting
            // bird.
            if (!BaklanSitting.activeSelf)
            {
                return;
            }
            if (targetCollider != null)
            {
                // Stops further clicks on this object.
                targetCollider.enabled = false;
            }
            BaklanFlying.transform.localPosition = _baklanFlyingDefaultPosition;
            // Copies the local rotation so the bird takes off in the direction the sitting bird
            // faces.
            BaklanFlying.transform.localRotation = BaklanSitting.transform.localRotation;
            BaklanFlying.SetActive(true);
            BaklanSitting.SetActive(false);
            AudioSounds.BirdQuacking.Play();
            if (Share.Pools != null && Share.Pools.PvePool != null)
            {
                var effect = Share.Pools.PvePool.GetFromPool(Share.PrefabLinks.BirdFeathersPrefab, 1);
                // The point is 0.2 up and 0.2 forward in the flying bird's local space, so it is
                // scaled and rotated with the bird.
                effect.transform.position = BaklanFlying.transform.TransformPoint(new Vector3(0.0f, 0.2f, 0.2f));
            }
        }
        #endregion
    }
}
