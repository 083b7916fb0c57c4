using UnityEngine;

namespace WELVALIO.Scripts {
  /// <summary>
  /// Cubic Bezier curve through p0 and p3, pulled toward p1 and p2; t runs from 0 to 1.
  /// </summary>
  public static class Bezier {
    const int DistanceSteps = 100;

    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
      t = Mathf.Clamp01(t);
      float u = 1f - t;
      return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }

    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
      t = Mathf.Clamp01(t);
      float u = 1f - t;
      return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
    }

    /// <summary>
    /// The t reached by moving distance along the curve from t; 1 when the curve ends first.
    /// </summary>
    public static float GetTimeByDistance(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, float distance) {
      const float step = 1f / DistanceSteps;
      Vector3 prev = GetPoint(p0, p1, p2, p3, t);
      while (t < 1f) {
        float next = Mathf.Min(1f, t + step);
        Vector3 point = GetPoint(p0, p1, p2, p3, next);
        float len = (point - prev).magnitude;
        if (len >= distance) {
          return t + (next - t) * (len > 0f ? distance / len : 0f);
        }
        distance -= len;
        prev = point;
        t = next;
      }
      return 1f;
    }
  }
}
