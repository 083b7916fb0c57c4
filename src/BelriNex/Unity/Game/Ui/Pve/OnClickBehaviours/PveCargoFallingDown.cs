/*
 * Drops a cargo object. After FallingTime seconds it opens the parachute, switches on the
 * RotateWiggle and TranslateWiggle components and slows the fall to a constant rate. After 120
 * frames in a row off screen it disables itself. OnDisable puts the cargo back at its local origin
 * with the parachute hidden and the timers cleared, ready for another drop. Awake is public so
 * that PveCraneCargoBehaviour can run the same setup.
 */
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveCargoFallingDown : MonoBehaviour
    {
        #region Fields
        public float Gravity;

        public float FallingTime;

        public GameObject Parachute;

        /// <summary>
        /// Distance moved down per frame, not per second.
        /// </summary>
        private float _speed;

        private Transform _transform;

        private float _startTime;

        // animations
        private RotateWiggle _rotateWiggle;
        private TranslateWiggle _translateWiggle;

        // visibility
        private const int InvisibleCounter = 120;
        private Renderer _renderer;
        private int _invisibleCounter;
        #endregion

        /// <summary>
        /// Bug: this script can not be initialized in <code>Start()</code>, because <code>Start()</code>'ll call after <code>OnEnabled()</code>
        /// </summary>
        public void Awake()
        {
            Parachute.SetActive(false);

            _rotateWiggle = GetComponent<RotateWiggle>();
            _rotateWiggle.enabled = false;

            _translateWiggle = GetComponent<TranslateWiggle>();
            _translateWiggle.enabled = false;
        }

        public void OnEnable()
        {
            if (_renderer == null)
            {
                _renderer = GetComponentInChildren<Renderer>();
            }
            // OnDisable uses this cached transform, so OnEnable must have run at least once before
            // the component is disabled.
            _transform = gameObject.transform;
            _startTime = Time.time;
        }

        public void OnDisable()
        {
            _transform.localPosition = Vector3.zero;
            Parachute.SetActive(false);
            _rotateWiggle.enabled = false;
            _translateWiggle.enabled = false;
            _speed = 0f;
            _startTime = 0f;
        }

        public void Update()
        {
            if (!Parachute.activeSelf)
            {
                // _startTime is 0 until an OnEnable, so the parachute cannot open before the
                // component has been enabled.
                if (_startTime > 0f && Time.time >= _startTime + FallingTime)
                {
                    Parachute.SetActive(true);
                    // start animations
                    _rotateWiggle.enabled = true;
                    _translateWiggle.enabled = true;
                    // The speed is cut to a third once; after that it stays constant, because it
                    // only grows while the parachute is closed.
                    _speed /= 3f;
                }
                else
                {
                    // The speed builds up each frame; with Gravity 0.5 at 60 fps, it reaches about
                    // 0.5 units per frame after one second.
                    _speed += Gravity * Time.deltaTime;
                }
            }

            var position = gameObject.transform.localPosition;
            position.y -= _speed;
            _transform.localPosition = position;

            if (_renderer.isVisible)
            {
                _invisibleCounter = 0;
            }
            else
            {
                _invisibleCounter++;
                if (_invisibleCounter >= InvisibleCounter)
                {
                    // Disables only the component, so OnDisable runs at once and puts the cargo
                    // back at its local origin.
                    enabled = false;
                }
            }
        }
    }
}
