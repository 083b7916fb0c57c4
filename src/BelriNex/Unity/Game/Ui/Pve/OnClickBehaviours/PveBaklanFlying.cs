/*
 * Flies a bird for as long as its object is active. Each OnEnable picks a random speed between 4
 * and 5, fires the TakeOff animator trigger and restarts the climb timer. Update climbs and moves
 * forward in local space, then moves forward only. It deactivates the object after 120 frames in a
 * row off screen.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveBaklanFlying : MonoBehaviour
    {
        #region Fields
        private Animator _animator;

        private const float MinSpeed = 4f;
        private const float MaxSpeed = 5f;

        private const float TakeOffDuration = 2.2f;

        private float _speed;
        private float _startTime;

        /// <summary>
        /// Measured in frames, not seconds: at 60 fps, 120 frames is about two seconds out of view.
        /// </summary>
        private const int InvisibleCounter = 120;
        private Renderer _myRenderer;
        private int _invisibleCounter;
        #endregion

        public void Update()
        {
            var pos = transform.localPosition;
            if (Time.time - _startTime < TakeOffDuration)
            {
                // Climb applies only during the first 2.2 s; for example, a speed of 4.5 gives a
                // climb of about 9.9 units.
                pos.y += _speed * Time.deltaTime;
            }
            pos.z += _speed * Time.deltaTime;
            transform.localPosition = pos;

            if (_myRenderer.isVisible)
            {
                _invisibleCounter = 0;
            }
            else
            {
                // Any visible frame resets the count, so only an unbroken run of invisible frames
                // hides the bird.
                _invisibleCounter++;
                if (_invisibleCounter >= InvisibleCounter)
                {
                    // Deactivating the object ends Update; the next activation runs OnEnable again
                    // with a new speed.
                    gameObject.SetActive(false);
                }
            }
        }

        public void OnEnable()
        {
            _speed = Random.Range(MinSpeed, MaxSpeed);
            if (_myRenderer == null)
            {
                // Looked up lazily and then cached; a Renderer and an Animator must exist among
                // the children.
                _myRenderer = GetComponentInChildren<Renderer>();
            }
            if (_animator == null)
            {
                _animator = GetComponentInChildren<Animator>();
            }
            _animator.SetTrigger("TakeOff");
            _startTime = Time.time;
        }
    }
}
