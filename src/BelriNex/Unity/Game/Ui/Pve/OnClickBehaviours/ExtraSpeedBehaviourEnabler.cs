/*
 * A click turns on ExtraSpeed on the Target's IExtraSpeedRotateBehaviour and shows the Effects
 * objects for Duration seconds. Update then disables the component and hides the effects.
 * OnDisable turns ExtraSpeed off, so disabling the component by any route ends the boost.
 */
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class ExtraSpeedBehaviourEnabler : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public float Duration = 1.5f;
        public GameObject Target;
        public GameObject[] Effects;

        private float _endTime;
        /// <summary>
        /// Looked up on the first successful Run and then reused.
        /// </summary>
        private IExtraSpeedRotateBehaviour _rotateComponent;
        #endregion

        #region Enable behaviour
        public void Update()
        {
            if (_endTime < Time.time)
            {
                // Disabling first makes OnDisable switch ExtraSpeed off before the effects are
                // hidden.
                enabled = false;
                EnableEffects(false);
            }
        }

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

        public void OnDisable()
        {
            // Stays null until a Run finds the component, in which case there is nothing to reset.
            if (_rotateComponent != null)
            {
                _rotateComponent.ExtraSpeed = false;
            }
            // Reset so that a later enable without Run ends in the next Update instead of resuming
            // an old timer.
            _endTime = 0f;
        }
        #endregion

        #region Impliment IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public void Run(Collider targetCollider = null)
        {
            // Target must be assigned; an inactive target ignores clicks.
            if (!Target.activeSelf)
            {
                return;
            }
            // A click while boosted neither restarts nor lengthens the timer.
            if (enabled)
            {
                return;
            }
            if (_rotateComponent == null)
            {
                _rotateComponent = Target.GetComponent<IExtraSpeedRotateBehaviour>();
            }
            // Without a rotate component on Target, the click does nothing and the component stays
            // disabled.
            if (_rotateComponent == null)
            {
                return;
            }
            _rotateComponent.ExtraSpeed = true;
            _endTime = Time.time + Duration;
            EnableEffects(true);
            enabled = true;
        }
        #endregion
    }
}
