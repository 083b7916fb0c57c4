using UnityEngine;

namespace WELVALIO.Scripts {
  /// <summary>
  /// Cubic curves joined end to end: points 0-3 make the first, 3-6 the next, and so on. Points are
  /// local to the transform; GetPoint and GetDirection answer in world space for t from 0 to 1.
  /// </summary>
  public class BezierSpline : MonoBehaviour {
    public Vector3[] Points = {
      new Vector3(1f, 0f, 0f),
      new Vector3(2f, 0f, 0f),
      new Vector3(3f, 0f, 0f),
      new Vector3(4f, 0f, 0f)
    };

    public Vector3 GetPoint(float t) {
      int i = CurveIndex(ref t);
      return transform.TransformPoint(Bezier.GetPoint(Points[i], Points[i + 1], Points[i + 2], Points[i + 3], t));
    }

    public Vector3 GetDirection(float t) {
      int i = CurveIndex(ref t);
      Vector3 velocity = transform.TransformPoint(Bezier.GetFirstDerivative(Points[i], Points[i + 1], Points[i + 2], Points[i + 3], t))
                         - transform.position;
      return velocity.normalized;
    }

    /// <summary>
    /// The first point of the curve that t falls on; t becomes the time within that curve.
    /// </summary>
    int CurveIndex(ref float t) {
      int curveCount = (Points.Length - 1) / 3;
      if (t >= 1f) {
        t = 1f;
        return (curveCount - 1) * 3;
      }
      t = Mathf.Clamp01(t) * curveCount;
      int i = (int)t;
      t -= i;
      return i * 3;
    }
  }
}
