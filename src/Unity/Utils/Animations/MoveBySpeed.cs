/*
 * Moves the object in world space each frame at Speed units per second along WorldDirection. The
 * direction is normalized, so its length has no effect.
 */
using UnityEngine;

namespace Unity.Utils.Animations
{
    public class MoveBySpeed : MonoBehaviour
    {
        public float Speed = 1f;
        public Vector3 WorldDirection = Vector3.forward;

        public void Update()
        {
            transform.position += WorldDirection.normalized*(Time.deltaTime*Speed);
        }
    }
}
