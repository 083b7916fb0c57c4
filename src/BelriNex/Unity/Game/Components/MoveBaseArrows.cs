/*
 * Keeps four movement arrows floating a fixed distance in front of the main camera and pulses each
 * outward along its own direction. A clicked collider maps back to a side. Each arrow's starting
 * local position is captured on the first Update.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
  public class MoveBaseArrows : MonoBehaviour
  {
    public enum Side
    {
      None,
      Left,
      Right,
      Up,
      Down
    }

    public GameObject LeftArrow;
    public GameObject RightArrow;
    public GameObject ForwardArrow;
    public GameObject BackArrow;

    GameObject[] _arrows;
    Vector3[] _posStart;
    /// <summary>
    /// Offsets follow the order of _arrows: left, right, forward, back.
    /// </summary>
    readonly Vector3[] _posDelta = new[] { Vector3.left, Vector3.right, Vector3.forward, Vector3.back };

    public float DistanceBeforeCamera = 7.0f;
    public float AnimPeriod = 1.5f;
    public float AnimDuration = 0.6f;
    public float AnimDeltaPos = 0.2f;

    public Side IsClickToArrow(Collider cl)
    {
      if (cl != null)
      {
        var go = cl.gameObject;
        if (go == LeftArrow)
          return Side.Left;
        if (go == RightArrow)
          return Side.Right;
        if (go == ForwardArrow)
          return Side.Up;
        if (go == BackArrow)
          return Side.Down;
      }
      return Side.None;
    }

    public void Update()
    {
      var p = Camera.main.transform.TransformPoint(0, 0, DistanceBeforeCamera);
      transform.position = p;

      // In each 1.5 s period, the first 0.6 s traces a sine arch out to 0.2 units and back, and
      // the rest stays still. At 0.3 s, d is sin(pi/2) * 0.2 = 0.2.
      var d = Mathf.Clamp01((Time.time%AnimPeriod)/AnimDuration);
      d = Mathf.Sin(d*Mathf.PI)*AnimDeltaPos;

      if (_arrows == null)
      {
        _arrows = new[] { LeftArrow, RightArrow, ForwardArrow, BackArrow };
        _posStart = new[] { LeftArrow.transform.localPosition, RightArrow.transform.localPosition, 
          ForwardArrow.transform.localPosition, BackArrow.transform.localPosition };
      }

      for (int i = 0; i < _arrows.Length; i++)
      {
        _arrows[i].transform.localPosition = _posStart[i] + _posDelta[i]*d;
      }
    }
  }
}
