/*
 * Places a camera at Distance from Center, looking at it. Angle sets the elevation and Rotation
 * the heading, both in radians.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    public struct LookAtPlaneCameraSource
    {
        public Vector3 Center;
        public float Angle;
        public float Distance;
        public float Rotation;

        public void Setup(Camera camera)
        {
            var rotationVector = new Vector3();
            // Example: an Angle of π/2 makes distToPlane 0 and y equal to -Distance, so the camera
            // sits straight above Center looking down.
            var distToPlane = Distance * Mathf.Cos(Angle);
            rotationVector.x = -distToPlane * Mathf.Cos(Rotation);
            rotationVector.y = -Distance * Mathf.Sin(Angle);
            rotationVector.z = -distToPlane * Mathf.Sin(Rotation);
            camera.transform.rotation = Quaternion.LookRotation(rotationVector);
            camera.transform.position = Center - rotationVector;
        }
    }
}
