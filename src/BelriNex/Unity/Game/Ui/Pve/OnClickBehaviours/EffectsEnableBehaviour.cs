/*
 * A click switches on every object in Effects for Duration seconds, and while the component is
 * enabled, Update switches them off again after that time. Clicks that arrive while the effects
 * are on are ignored.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class EffectsEnableBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public float Duration = 1.5f;
        public GameObject[] Effects;

        /// <summary>
        /// Time.time at which the effects end; 0 until the first Run.
        /// </summary>
        private float _endTime;
        #endregion

        #region Enable behaviour
        private void EnableEffects(bool enable)
        {
            if (Effects != null)
            {
                for (var i = 0; i < Effects.Length; i++)
                {
                    Effects[i].SetActive(enable);
                }
            }
        }

        /// <summary>
        /// A component that starts enabled has _endTime 0, so its first Update hides the effects
        /// and disables it.
        /// </summary>
        public void Update()
        {
            if (_endTime < Time.time)
            {
                EnableEffects(false);
                enabled = false;
            }
        }
        #endregion

        #region Impliment IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Run(Collider targetCollider)
        {
            // Ignores clicks while running, so a repeated tap cannot extend the duration.
            if (enabled)
            {
                return;
            }
            _endTime = Time.time + Duration;
            EnableEffects(true);
            enabled = true;
        }
        #endregion
    }
}
