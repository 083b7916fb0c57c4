/*
 * Moves MoveBody at constant speed along a spline of joined cubic Bezier segments, then back,
 * pausing at each end. Start takes the control points from the BezierSpline; each segment uses
 * four consecutive points, and the next segment starts three points further on. Update turns Speed
 * into a distance for the frame, carries that distance across segment boundaries and places the
 * body at the resulting point in world space. DoneAnimation reverses the point array so that the
 * same forward walk runs the other way.
 */
using WELVALIO.Scripts;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Unity.Utils.Animations
{
    [RequireComponent(typeof(BezierSpline))]
    public class AnimSpline : MonoBehaviour
    {
        public Transform MoveBody;

        public float Speed = 10f;
        public bool RotateForward = true;
        public float PauseBegin;
        public float PauseEnd;

        private Vector3[] _points;
        private int _index;
        private float _percentInCurrentCurve;
        private bool _moveBackward;
        private Transform _transform;
        private float _pauseTime;

        public void Start()
        {
            _transform = transform;
            _index = 0;
            _percentInCurrentCurve = 0.0f;
            // The point count must be 3n+1 with n at least 1, because the segment starting at
            // _index reads four points.
            _points = GetComponentInChildren<BezierSpline>().Points;
            _pauseTime = Time.time + PauseBegin * Random.value;
        }

        public void Update()
        {
            if (Time.time < _pauseTime)
            {
                return;
            }
            float deltaTime = Time.deltaTime;
            // A zero delta, as with a time scale of 0, leaves the body where it is.
            if (deltaTime <= 0f)
            {
                return;
            }
            bool doneAnimation = false;
            // Distance for this frame, measured in the spline's local units before TransformPoint.
            var length = Speed * deltaTime;
            float time;
            while (length > 0)
            {
                time = Bezier.GetTimeByDistance(
                    _points[_index], _points[_index + 1], _points[_index + 2], _points[_index + 3],
                    _percentInCurrentCurve, length);
                // A result of 1 or more means this frame's distance runs past the end of the
                // current segment.
                if (time >= 1.0f)
                {
                    if (_index < _points.Length - 4)
                    {
                        var lastLength = length;
                        // Subtracts the straight-line distance from the current point to the
                        // segment end, then continues from the start of the next segment.
                        length = lastLength - (Bezier.GetPoint(
                                   _points[_index], _points[_index + 1], _points[_index + 2], _points[_index + 3],
                                   1.0f) -
                               Bezier.GetPoint(
                                   _points[_index], _points[_index + 1], _points[_index + 2], _points[_index + 3],
                                   _percentInCurrentCurve)).magnitude;
                        _index += 3;
                        _percentInCurrentCurve = 0.0f;
                    }
                    else
                    {
                        // On the last segment the body stops at its end and any remaining distance
                        // is dropped.
                        _percentInCurrentCurve = 1.0f;
                        doneAnimation = true;
                        break;
                    }
                }
                else
                {
                    _percentInCurrentCurve = time;
                    break;
                }
            }
            
            Vector3 oldPosition = MoveBody.position;
            Vector3 newPos = Bezier.GetPoint(
                _points[_index], _points[_index + 1], _points[_index + 2], _points[_index + 3],
                _percentInCurrentCurve);
            MoveBody.position = _transform.TransformPoint(newPos);
            if (RotateForward)
            {
                Vector3 direction = MoveBody.position - oldPosition;
                // Skips moves shorter than about 0.03 units, so the facing does not jitter.
                if (direction.sqrMagnitude > 0.001f)
                {
                    // The reversed point array already moves backward, so the direction
                    // already points along travel and needs no flip.
                    MoveBody.rotation = Quaternion.LookRotation(direction);
                }
            }
            if (doneAnimation)
            {
                DoneAnimation();
            }
        }


        private void DoneAnimation()
        {
            // Read before the flip: finishing the forward pass waits PauseEnd and finishing the
            // return waits PauseBegin, each scaled by 0.5 to 1.5.
            _pauseTime = Time.time + (_moveBackward ? PauseBegin : PauseEnd) * (Random.value + 0.5f);
            _moveBackward = !_moveBackward;
            _index = 0;
            _percentInCurrentCurve = 0.0f;
            System.Array.Reverse(_points);
        }
    }
}
