// Stands in for Unity's GeometryUtility: the six planes of a camera's view frustum, in Unity's
// order (left, right, bottom, top, near, far), with normals pointing into the frustum.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 P(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
            var inside = P(0.5f, 0.5f, (n + f) / 2);
            Plane Inward(Vector3 a, Vector3 b, Vector3 c)
            {
                var plane = new Plane(a, b, c);
                return plane.GetDistanceToPoint(inside) < 0 ? new Plane(-plane.normal, -plane.distance) : plane;
            }
            return new[]
            {
                Inward(P(0, 0, n), P(0, 1, n), P(0, 1, f)),
                Inward(P(1, 0, n), P(1, 1, n), P(1, 1, f)),
                Inward(P(0, 0, n), P(1, 0, n), P(1, 0, f)),
                Inward(P(0, 1, n), P(1, 1, n), P(1, 1, f)),
                Inward(P(0, 0, n), P(1, 0, n), P(1, 1, n)),
                Inward(P(0, 0, f), P(1, 0, f), P(1, 1, f)),
            };
        }
    }
}
