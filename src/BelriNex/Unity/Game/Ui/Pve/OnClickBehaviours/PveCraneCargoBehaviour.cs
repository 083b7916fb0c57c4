/*
 * Start creates the cargo from CargoPrefab as a child at local origin and keeps its falling
 * component disabled. A click disables the clicked collider, enables the falling component so the
 * cargo drops, and starts a coroutine. The coroutine turns the crane 12 degrees about Y from its
 * start rotation at 60 degrees per second.
 */
using System.Collections;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours
{
    public class PveCraneCargoBehaviour : MonoBehaviour, IPveClickBehaviour
    {
        #region Fields
        public GameObject Crane;
        public GameObject CargoPrefab;
        private GameObject _cargo;
        private PveCargoFallingDown _cargoFalling;

        private Quaternion _craneStartRotation;
        /// <summary>
        /// Yaw offset of 12 degrees, applied relative to the crane's recorded start rotation.
        /// </summary>
        private static readonly Quaternion Rotate90 = Quaternion.Euler(0.0f, 12.0f, 0.0f);
        private const float Speed = 60f;
        #endregion

        #region Pve Logic
        public void Start()
        {
            DoInstantiate();
            if (Crane != null)
            {
                // Recorded once in Start; each rotation aims at this start rotation plus the
                // offset.
                _craneStartRotation = Crane.transform.localRotation;
            }
        }

        public void Run(Collider targetCollider = null)
        {
            if (targetCollider != null)
            {
                targetCollider.enabled = false;
            }
            // Null when CargoPrefab is unset or the cargo has no PveCargoFallingDown component.
            if (_cargoFalling != null)
            {
                _cargoFalling.enabled = true;
            }
            if (Crane != null)
            {
                StartCoroutine(RotateCrane());
            }
        }

        private IEnumerator RotateCrane()
        {
            // The target is relative to the start rotation, not the current one, so repeated runs
            // cannot turn the crane past the offset; 12 degrees at 60 per second takes about 0.2
            // s.
            var targetRotation = _craneStartRotation * Rotate90;
            while (Crane.transform.localRotation != targetRotation)
            {
                // RotateTowards returns the target exactly once it is within one step, which ends
                // the loop.
                Crane.transform.localRotation = Quaternion.RotateTowards(Crane.transform.localRotation, targetRotation, Speed * Time.deltaTime);
                yield return null;
            }
        }

        private void DoInstantiate()
        {
            // Creates at most one cargo per component.
            if (_cargo == null && CargoPrefab != null)
            {
                _cargo = Instantiate(CargoPrefab);
                _cargo.transform.SetParent(transform, false);
                _cargo.transform.localPosition = Vector3.zero;
                _cargo.transform.localRotation = Quaternion.identity;
                _cargoFalling = _cargo.GetComponent<PveCargoFallingDown>();
                if (_cargoFalling != null)
                {
                    // Kept disabled so the cargo hangs in place until Run enables it.
                    _cargoFalling.enabled = false;
                    // Runs the cargo's setup directly: its parachute is hidden and both wiggles
                    // are disabled.
                    _cargoFalling.Awake();
                }
            }
        }
        #endregion

        #region Impliment IPveClickBehaviour
        bool IPveClickBehaviour.enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
