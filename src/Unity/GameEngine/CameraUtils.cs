/*
 * Camera extension helpers that cast rays onto a plane to find world points, by default the
 * horizontal plane through the origin. Each projection goes through Plane.Raycast, so a ray
 * parallel to the plane or pointing away from it finds no point. Also provides screen-edge
 * detection for touches and a per-component quaternion comparison.
 */
using System;
using UnityEngine;

namespace Unity.GameEngine
{
    public static class CameraUtils
    {
        /// <summary>
        /// Maximum difference allowed per quaternion component before IsRotated reports a rotation.
        /// </summary>
        public const double Eps = 0.02;

        [Flags]
        public enum ScreenEdge
        {
            None = 0,
            Left = 1,
            Right = 2,
            Top = 4,
            Bottom = 8,
        }

        /// <summary>
        /// A public static field that every overload without a plane argument reads, so reassigning
        /// it changes all of them.
        /// </summary>
        public static Plane Plane = new Plane(Vector3.up, Vector3.zero);

        /// <summary>
        /// When the ray misses the plane, returns false and a zero vector.
        /// </summary>
        public static bool ScreenToPlane(this Camera camera, Vector3 screenPoint, Plane plane, out Vector3 pos)
        {
            float distance;
            Ray ray = camera.ScreenPointToRay(screenPoint);
            if (!plane.Raycast(ray, out distance))
            {
                pos = default(Vector3);
                return false;
            }

            pos = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenToPlane(this Camera camera, Vector3 screenPoint, out Vector3 pos)
        {
            return ScreenToPlane(camera, screenPoint, Plane, out pos);
        }

        /// <summary>
        /// Fills res with the plane points for the bottom-left, bottom-right, top-left and
        /// top-right viewport corners, in that order. res needs at least four slots, and a corner
        /// whose ray misses keeps its previous value.
        /// </summary>
        public static void ProjectViewportToPlane(this Camera camera, ref Vector3[] res)
        {
            float distance;
            Ray r = camera.ViewportPointToRay(Vector3.zero);
            if (Plane.Raycast(r, out distance))
            {
                res[0] = r.GetPoint(distance);
            }

            r = camera.ViewportPointToRay(new Vector3(1, 0));
            if (Plane.Raycast(r, out distance))
            {
                res[1] = r.GetPoint(distance);
            }

            r = camera.ViewportPointToRay(new Vector3(0, 1));
            if (Plane.Raycast(r, out distance))
            {
                res[2] = r.GetPoint(distance);
            }

            r = camera.ViewportPointToRay(new Vector3(1, 1));
            if (Plane.Raycast(r, out distance))
            {
                res[3] = r.GetPoint(distance);
            }
        }

        /// <summary>
        /// When the ray misses, returns Vector3.zero. The screen-point and centre variants below do
        /// the same.
        /// </summary>
        public static Vector3 ProjectViewportToPlane(this Camera camera, Vector2 point)
        {
            float distance;
            Ray r = camera.ViewportPointToRay(point);
            return !Plane.Raycast(r, out distance) ? Vector3.zero : r.GetPoint(distance);
        }

        public static Vector3 ProjectViewportToPlane(this Camera camera, float x, float y)
        {
            return camera.ProjectViewportToPlane(new Vector2(x, y));
        }

        public static Vector3 ProjectScreenToPlane(this Camera camera, Vector2 point)
        {
            float distance;
            Ray r = camera.ScreenPointToRay(point);
            return !Plane.Raycast(r, out distance) ? Vector3.zero : r.GetPoint(distance);
        }

        public static Vector3 ProjectCenterToPlane(this Camera camera)
        {
            float distance;
            Ray r = camera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
            return !Plane.Raycast(r, out distance) ? Vector3.zero : r.GetPoint(distance);
        }

        /// <summary>
        /// Distance along the camera's forward direction to the plane, or 0 when forward does not
        /// reach it.
        /// </summary>
        public static float DistanceToPlane(this Camera camera)
        {
            float distance;
            Ray r = new Ray(camera.transform.position, camera.transform.forward);
            if (Plane.Raycast(r, out distance))
            {
                return distance;
            }

            return 0f;
        }

        /// <summary>
        /// Flags the nearer horizontal edge and the nearer vertical edge when the position lies
        /// within borderWidthInch of them. When Screen.dpi is unknown it uses 96 dpi. Example: x =
        /// 20 on a 160 dpi screen is 0.125 inch from the left edge, so Left is set.
        /// </summary>
        public static ScreenEdge ItsScreenEdge(Vector2 screenPosition, float borderWidthInch = 0.2f)
        {
            var result = ScreenEdge.None;

            float screenDpi = Screen.dpi > 0 ? Screen.dpi : 96;

            bool isLeft = screenPosition.x < Screen.width * 0.5f;
            float distance = (isLeft ? screenPosition.x : (Screen.width - screenPosition.x)) / screenDpi;
            if (distance <= borderWidthInch)
            {
                result = result | (!isLeft ? ScreenEdge.Right : ScreenEdge.Left);
            }

            // Positions below half the height are measured from y = 0 and flagged Bottom; the rest
            // are measured from the top and flagged Top.
            bool isUp = screenPosition.y < Screen.height * 0.5f;
            distance = (isUp ? screenPosition.y : (Screen.height - screenPosition.y)) / screenDpi;
            if (distance <= borderWidthInch)
            {
                result = result | (!isUp ? ScreenEdge.Top : ScreenEdge.Bottom);
            }

            return result;
        }

        /// <summary>
        /// True when any of the four components differs by more than Eps.
        /// </summary>
        public static bool IsRotated(Quaternion def, Quaternion current)
        {
            return Math.Abs(def.x - current.x) > Eps
                   || Math.Abs(def.y - current.y) > Eps
                   || Math.Abs(def.z - current.z) > Eps
                   || Math.Abs(def.w - current.w) > Eps;
        }
    }
}
