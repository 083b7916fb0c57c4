/*
 * Moves the object along LocalDirection at Speed units per second, and snaps it back to its
 * parent's origin when disabled.
 */
using UnityEngine;

namespace Unity.Utils.Animations {
    public class TutorialUnitMove : MonoBehaviour {
        public float Speed = 1.5f;

        public Vector3 LocalDirection = Vector3.forward;

        public void Update() {
            // Normalizing keeps the speed independent of the direction's length. A zero vector
            // produces no movement.
            transform.localPosition += LocalDirection.normalized * (Time.deltaTime * Speed);
        }

        public void OnDisable() {
            transform.localPosition = Vector3.zero;
        }
    }
}
