/*
 * Plays a ship's moves on the PvE grid as a queue of mover objects. MoveTo and RotateTo turn a
 * one-cell step or a turn into rotate and Bezier movers, NextStep drives the running mover and
 * starts the next one, and OnAnimationDoneAction reports when a move has played out. Position and
 * Rotation hold the logical grid state and change at once on each call, while the transform
 * catches up over later NextStep calls. All movers share the _speed field by reference, so speed
 * carries over from one segment to the next. Init or Awake must run first to cache the transform
 * and propeller component, and NextStep is meant to be called once per frame, since ShipMoverBezie
 * advances by Time.deltaTime.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using WELVALIO.Scripts;
using Unity.Utils;
using UnityEngine;
using Share = BelriNex.Unity.Game.Share;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveShipAnimation2 : MonoBehaviour
    {
        /// <summary>
        /// Acceleration and braking both run at SpeedMax/StopTime = 10 m/s², so a stop from 8 m/s
        /// takes 0.8 s.
        /// </summary>
        public const float SpeedMax = 8f; // m/sec
        public const float StopTime = 0.8f; // sec
        /// <summary>
        /// Length of one ShipMoverRotate turn, whatever the angle.
        /// </summary>
        public const float RotateTime = 1f; // sec

        /// <summary>
        /// Pitch limit applied when the ship tilts along a climbing or diving path.
        /// </summary>
        public const float MaxRotateX = 20f; // grad

        /// <summary>
        /// Speed fraction used for full-speed moves; the others use 0.5.
        /// </summary>
        private const float FlyOffSpeedPercent = 1f;

        /// <summary>
        /// Picked by FlyFromBase from the travel direction and the quarter turns from travel to
        /// final heading: the plain spline for 0 or 2, the 1 and 3 variants for one or three;
        /// points are turned by RotationAtBase and placed at the base cell.
        /// </summary>
        public BezierSpline FlyOutForward;
        public BezierSpline FlyOutForward1;
        public BezierSpline FlyOutForward3;

        public BezierSpline FlyOutRight;
        public BezierSpline FlyOutRight1;
        public BezierSpline FlyOutRight3;

        public BezierSpline FlyOutLeft;
        public BezierSpline FlyOutLeft1;
        public BezierSpline FlyOutLeft3;

        public BezierSpline FlyOutBack;
        public BezierSpline FlyOutBack1;
        public BezierSpline FlyOutBack3;

        /// <summary>
        /// Picked the same way by FlyToBase from the current heading relative to the travel
        /// direction and turned by the current heading; a missing spline falls back to FlyMove.
        /// </summary>
        public BezierSpline FlyInForward;
        public BezierSpline FlyInForward1;
        public BezierSpline FlyInForward3;

        public BezierSpline FlyInRight;
        public BezierSpline FlyInRight1;
        public BezierSpline FlyInRight3;

        public BezierSpline FlyInLeft;
        public BezierSpline FlyInLeft1;
        public BezierSpline FlyInLeft3;

        public BezierSpline FlyInBack;
        public BezierSpline FlyInBack1;
        public BezierSpline FlyInBack3;

        /// <summary>
        /// Raised when a mover reports done and nothing is queued, or at once after an invalid
        /// move.
        /// </summary>
        public Action OnAnimationDoneAction;

        private Transform _transform;
        private float _speed; // m/sec
        /// <summary>
        /// Pending movers; only NextAnimate dequeues them.
        /// </summary>
        private readonly Queue<IShipMover> _nextAnimate = new Queue<IShipMover>();
        private IShipMover _currentAnimation;
        /// <summary>
        /// Makes the callback fire only once per mover, although Update keeps reporting done until
        /// the mover finishes.
        /// </summary>
        private bool _currentAnimationDone;
        /// <summary>
        /// Cell where steps from or to it pick the fly-out or fly-in splines.
        /// </summary>
        private Vector _hqPosition;
        private PveShipPropellers _shipPropellers;


        public bool Animating
        {
            get { return _currentAnimation != null; }
        }

        public Vector Position { get; private set; }

        public Rotation Rotation { get; private set; }

        public bool AtBase
        {
            // Compares the logical Position, so it turns true as soon as MoveTo to the base is
            // called, before the fly-in has played.
            get { return Position == _hqPosition; }
        }

        public bool MoveToBase { get; private set; }

        /// <summary>
        /// Components are looked up only when missing, so Init works whether or not Awake has
        /// already run.
        /// </summary>
        public void Init(Vector hqPosition)
        {
            _hqPosition = hqPosition;
            MoveToBase = false;
            if (_shipPropellers == null)
            {
                _shipPropellers = GetComponent<PveShipPropellers>();
            }

            if (_transform == null)
            {
                _transform = transform;
            }
        }

        public void AnimateVisible(bool visible, float duration = 0, float pause = 0)
        {
            if (_shipPropellers != null)
            {
                _shipPropellers.AnimateVisible(visible, duration, pause);
            }
        }

        /// <summary>
        /// Drops the running and queued movers without finishing them, then snaps the transform to
        /// the given cell and heading and shows the ship at once.
        /// </summary>
        public void Reset(Vector pos, Rotation rot)
        {
            _currentAnimation = null;
            MoveToBase = false;
            _nextAnimate.Clear();
            AnimateVisible(true);
            Position = pos;
            Rotation = rot;
            ResetPos();
        }

        /// <summary>
        /// The helpers read Position and Rotation as the start state, so both are assigned only
        /// after them, at the end of this method.
        /// </summary>
        public void MoveTo(Vector pos, Rotation rot, bool andStop, bool fullSpeed)
        {
            bool error = false;
            MoveToBase = false;
            var lastPos = Position;
            // Manhattan distance 1 means an orthogonal neighbour: (2,3) to (3,3) gives 1, while a
            // diagonal (3,4) gives 2 and goes to the else branch.
            if (Mathf.Abs(lastPos.X - pos.X) + Mathf.Abs(Position.Y - pos.Y) == 1)
            {
                if (Position == _hqPosition)
                {
                    FlyFromBase(pos, rot, andStop);
                }
                else
                {
                    if (pos == _hqPosition)
                    {
                        MoveToBase = true;
                        FlyToBase(pos);
                    }
                    else
                    {
                        Rotation dir = PveAnimator.GetDir(Position, pos);
                        // Final heading equals the travel direction, so the ship flies straight;
                        // otherwise FlyMove handles the turn.
                        if (rot == dir)
                        {
                            FlyForward(pos, andStop, fullSpeed);
                        }
                        else
                        {
                            FlyMove(pos, rot, andStop, fullSpeed);
                        }
                    }
                }
            }
            else
            {
                if (pos == Position)
                {
                    RotateInPlace(rot);
                }
                else
                {
                    // No mover is queued here, so the done callback is raised below to let the
                    // caller go on.
                    Debug.LogWarning("Wrong ship move. Last pos=" + Position + " move to " + pos);
                    Reset(pos, rot);
                    error = true;
                }
            }

            Position = pos;
            Rotation = rot;

            if (error && OnAnimationDoneAction != null)
            {
                OnAnimationDoneAction();
            }
        }

        public void RotateTo(Rotation rot)
        {
            // Same heading queues nothing and raises no callback.
            if (rot != Rotation)
            {
                RotateInPlace(rot);
                Rotation = rot;
            }
        }

        public void Awake()
        {
            _transform = transform;
            _shipPropellers = GetComponent<PveShipPropellers>();
        }

        /// <summary>
        /// A mover can report done before it finishes (ShipMoverBezie with actionDoneAtPercent
        /// below 1), so the callback and the removal of the mover are tracked apart; the callback
        /// fires only if the queue is empty at that moment.
        /// </summary>
        public void NextStep()
        {
            if (_currentAnimation != null)
            {
                bool done;
                var animDone = _currentAnimation.Update(_transform, ref _speed, out done);
                if (animDone)
                {
                    _currentAnimation = null;
                }

                if (done && !_currentAnimationDone)
                {
                    _currentAnimationDone = true;
                    if (_nextAnimate.Count == 0)
                    {
                        if (OnAnimationDoneAction != null)
                        {
                            OnAnimationDoneAction();
                        }
                    }
                }
            }

            // Starts the next queued mover in the same call, leaving no idle frame between
            // segments.
            if (_currentAnimation == null && _nextAnimate.Count > 0)
            {
                NextAnimate();
            }
        }

        private void ResetPos()
        {
            // The next Bezier mover then accelerates from rest.
            _speed = 0f;

            _transform.localPosition = ViewPve.CellCenter2View(Position);

            _transform.localRotation = Quaternion.Euler(0, ((int) Rotation)*90, 0);

            if (_shipPropellers != null)
            {
                _shipPropellers.Reset();
            }
        }

        /// <summary>
        /// When the only queued mover is a rotation its target is replaced, so repeated turns
        /// collapse into one; otherwise a new rotation starts or is queued.
        /// </summary>
        private void RotateInPlace(Rotation rot)
        {
            if (_nextAnimate.Count == 1)
            {
                var rotate = _nextAnimate.Peek() as ShipMoverRotate;
                if (rotate != null)
                {
                    rotate.SetRotateTo(rot);
                    return;
                }
            }

            NextAnimate(new ShipMoverRotate(rot));
        }

        private void FlyForward(Vector pos, bool andStop, bool fullSpeed)
        {
            var rot = PveAnimator.GetDir(Position, pos);
            if (rot != Rotation)
            {
                RotateInPlace(rot);
            }

            NextAnimate(new ShipMoverBezie(pos, rot, fullSpeed ? FlyOffSpeedPercent : 0.5f, andStop));
        }

        private void FlyToBase(Vector pos)
        {
            var rot = PveAnimator.GetDir(Position, pos);
            // Quarter turns from travel direction to current heading, taken mod 4 by masking with
            // 3: integer values 0 and 1 give -1 & 3 = 3, selecting a 3 variant.
            int dir = (int) Rotation - (int) rot;
            dir = dir & 3;
            BezierSpline spline;
            switch (rot)
            {
                case Rotation.R90:
                    spline = dir == 1 ? FlyInLeft1 : dir == 3 ? FlyInLeft3 : FlyInLeft;
                    break;
                case Rotation.R180:
                    spline = dir == 1 ? FlyInBack1 : dir == 3 ? FlyInBack3 : FlyInBack;
                    break;
                case Rotation.R270:
                    spline = dir == 1 ? FlyInRight1 : dir == 3 ? FlyInRight3 : FlyInRight;
                    break;
                default:
                    spline = dir == 1 ? FlyInForward1 : dir == 3 ? FlyInForward3 : FlyInForward;
                    break;
            }

            if (spline == null)
            {
                Debug.LogWarning("Undefined FlyIn spline for rotate=" + rot + " dir=" + dir + " ShipPos=" + Position);
                FlyMove(pos, Share.PveAnimator.RotationAtBase, true, true);
                return;
            }

            // The spline is authored in the ship's frame: it is turned by the current heading r1,
            // and the mover ends on the base heading r2.
            var r1 = Quaternion.Euler(0, ((int) Rotation)*90, 0);
            var r2 = Quaternion.Euler(0, ((int) Share.PveAnimator.RotationAtBase)*90, 0);
            NextAnimate(new ShipMoverBezie(GetSplinePoints(spline, r1), r2, FlyOffSpeedPercent, true));
        }

        private void FlyFromBase(Vector pos, Rotation rot, bool andStop)
        {
            var fromRot = PveAnimator.GetDir(Position, pos);
            // Quarter turns from the travel direction to the wanted final heading, mod 4.
            int dir = (int) rot - (int) fromRot;
            dir = dir & 3;
            BezierSpline spline;
            switch (fromRot)
            {
                case Rotation.R90:
                    spline = dir == 1 ? FlyOutRight1 : dir == 3 ? FlyOutRight3 : FlyOutRight;
                    break;
                case Rotation.R180:
                    spline = dir == 1 ? FlyOutBack1 : dir == 3 ? FlyOutBack3 : FlyOutBack;
                    break;
                case Rotation.R270:
                    spline = dir == 1 ? FlyOutLeft1 : dir == 3 ? FlyOutLeft3 : FlyOutLeft;
                    break;
                default:
                    spline = dir == 1 ? FlyOutForward1 : dir == 3 ? FlyOutForward3 : FlyOutForward;
                    break;
            }

            if (spline == null)
            {
                Debug.LogWarning("Undefined FlyOut spline for rotate=" + fromRot);
                FlyMove(pos, rot, true, true);
                return;
            }

            var r1 = Quaternion.Euler(0, ((int) Share.PveAnimator.RotationAtBase)*90, 0);
            var r2 = Quaternion.Euler(0, ((int) rot)*90, 0);
            NextAnimate(new ShipMoverBezie(GetSplinePoints(spline, r1), r2, FlyOffSpeedPercent, andStop));
        }

        /// <summary>
        /// Copies the spline's points into view space, each rotated by r and offset by the centre
        /// of Position, still the start cell here. The copy keeps the spline's own points intact
        /// when ShipMoverBezie overwrites the first two.
        /// </summary>
        private Vector3[] GetSplinePoints(BezierSpline spline, Quaternion r)
        {
            var p = ViewPve.CellCenter2View(Position);
            var points = spline.Points;
            var dest = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                dest[i] = r*points[i] + p;
            }

            return dest;
        }

        /// <summary>
        /// Without a stop at full speed, the path runs 1.6 units past the target cell's centre
        /// along rot and reports done at parameter 0.8 (StopTime passed as actionDoneAtPercent), so
        /// the next step can take over while the ship still moves. Otherwise the ship turns to the
        /// travel direction, flies to the cell and turns to rot.
        /// </summary>
        private void FlyMove(Vector pos, Rotation rot, bool andStop, bool fullSpeed)
        {
            float speedPercent = fullSpeed ? FlyOffSpeedPercent : 0.5f;

            if (!andStop && fullSpeed)
            {
                var q = Quaternion.Euler(0, ((int) rot)*90, 0);
                var end = ViewPve.CellCenter2View(pos) + q*new Vector3(0, 0, 1.6f);
                NextAnimate(new ShipMoverBezie(end, q, speedPercent, false, StopTime));
                return;
            }

            var rot2 = PveAnimator.GetDir(Position, pos);
            if (rot2 != Rotation)
            {
                RotateInPlace(rot2);
            }

            // Brakes first whenever a final turn follows.
            NextAnimate(new ShipMoverBezie(pos, rot2, speedPercent, andStop || (rot2 != rot)));
            if (rot2 != rot)
            {
                RotateInPlace(rot);
            }
        }

        /// <summary>
        /// With an argument, starts the mover if none runs, else appends it; without one, dequeues
        /// only when nothing runs. Start gets the current _speed so a Bezier mover goes on at the
        /// speed the last one left.
        /// </summary>
        private void NextAnimate(IShipMover anim = null)
        {
            if (anim == null)
            {
                if (_currentAnimation != null || _nextAnimate.Count == 0)
                {
                    return;
                }

                anim = _nextAnimate.Dequeue();
            }

            if (_currentAnimation == null)
            {
                _currentAnimation = anim;
                _currentAnimation.Start(_transform, _speed);
                _currentAnimationDone = false;
            }
            else
            {
                _nextAnimate.Enqueue(anim);
            }
        }
    }

    /// <summary>
    /// Turns the ship in place from its heading at Start to the target over RotateTime seconds with
    /// cubic easing, and forces speed to zero.
    /// </summary>
    internal class ShipMoverRotate : IShipMover
    {
        private Quaternion _rotateFrom;
        private Quaternion _rotateTo;
        private float _startTime;

        public ShipMoverRotate(Rotation rotateTo)
        {
            SetRotateTo(rotateTo);
        }

        /// <summary>
        /// May be called while still queued, before Start; only the target changes.
        /// </summary>
        public void SetRotateTo(Rotation rotateTo)
        {
            _rotateTo = Quaternion.Euler(0, ((int) rotateTo)*90, 0);
        }

        public void Start(Transform ship, float speed)
        {
            _startTime = Time.time;
            _rotateFrom = ship.localRotation;
        }

        public bool Update(Transform ship, ref float speed, out bool done)
        {
            var t = global::Unity.Utils.EaseFuctions.EaseInOutCubic((Time.time - _startTime)/PveShipAnimation2.RotateTime);
            ship.localRotation = Quaternion.Slerp(_rotateFrom, _rotateTo, t);
            if (speed > 0)
            {
                speed = 0;
            }
            // Done once the eased value reaches 1.
            done = t >= 1;

            return done;
        }

        public void _DrawGizmos(Transform ship)
        {
        }
    }

    /// <summary>
    /// Moves the ship along a chain of cubic Bezier segments, accelerating to a target speed and
    /// braking when asked, facing along the curve with pitch clamped.
    /// </summary>
    internal class ShipMoverBezie : IShipMover
    {
        private readonly Quaternion _rotateTo;
        private CurveDistanceTable _curve;
        private float _percent;
        /// <summary>
        /// Set once braking has started; speed then heads for 0.
        /// </summary>
        private bool _doStop;
        private readonly float _speedPercent;
        private readonly float _actionDoneAtPercent;
        private readonly bool _needStop;
        private readonly Vector3[] _points;
        private readonly int _curveCount;
        /// <summary>
        /// Target speed; 0 means keep the current speed.
        /// </summary>
        private float _speedTo;

        public ShipMoverBezie(Vector3[] points, Quaternion rotateTo, float speedPercent, bool andStop,
            float actionDoneAtPercent = 1f)
        {
            if (points == null || points.Length < 4)
            {
                throw new ArgumentException("Need ship bezier points");
            }

            if (speedPercent <= 0)
            {
                throw new ArgumentException("Wrong speedPercent=" + speedPercent);
            }

            _points = points;
            // Segments share end points, so 3n+1 points make n segments: 4 points give 1, 7 give
            // 2.
            _curveCount = (points.Length - 1)/3;
            _rotateTo = rotateTo;
            _speedPercent = speedPercent;
            _needStop = andStop;
            _actionDoneAtPercent = actionDoneAtPercent;
        }

        /// <summary>
        /// The first two points are placeholders that Start replaces; the third sits 2 units behind
        /// the target along rotateTo so the ship arrives on that heading.
        /// </summary>
        public ShipMoverBezie(Vector3 positionTo, Quaternion rotateTo, float speedPercent, bool andStop,
            float actionDoneAtPercent = 1f)
            : this(new[]
            {
                Vector3.zero,
                Vector3.zero,
                positionTo + rotateTo*new Vector3(0, 0, -2f), positionTo
            }, rotateTo, speedPercent, andStop, actionDoneAtPercent)
        {
        }

        public ShipMoverBezie(Vector positionTo, Rotation rotateTo, float speedPercent, bool andStop,
            float actionDoneAtPercent = 1f)
            : this(ViewPve.CellCenter2View(positionTo), Quaternion.Euler(0, ((int) rotateTo)*90, 0), speedPercent,
                andStop, actionDoneAtPercent)
        {
        }

        public void Start(Transform ship, float speed)
        {
            // The path starts at the ship and leaves along its forward axis, one unit ahead.
            _points[0] = ship.localPosition;
            _points[1] = ship.localPosition + ship.TransformDirection(Vector3.forward);

            _curve = new CurveDistanceTable();
            // Samples the curve 20 times so it can be walked by arc length.
            _curve.Init(20, GetPoint);

            // _speedTo stays 0 when speed is within 0.1 of the target, e.g. 4 m/s at fraction 0.5,
            // and then speed is left alone until braking.
            if (Math.Abs(PveShipAnimation2.SpeedMax*_speedPercent - speed) > 0.1f)
            {
                _speedTo = PveShipAnimation2.SpeedMax*_speedPercent;
            }
        }

        public bool Update(Transform ship, ref float speed, out bool done)
        {
            float dt = Time.deltaTime;
            // Задержка, нужно подождать
            if (dt <= 0f)
            {
                done = false;
                return false;
            }

            if (_doStop || _speedTo > 0)
            {
                speed = Mathf.MoveTowards(speed, _doStop ? 0 : _speedTo,
                    PveShipAnimation2.SpeedMax*dt/PveShipAnimation2.StopTime);
            }

            // A floor of 0.6 m/s keeps the ship creeping even at speed 0, so a braked mover still
            // reaches the end.
            var dist = Mathf.Max(0.6f, speed)*dt;
            _percent = _curve.GetTimeMoveByDist(_percent, dist);
            bool animOut = _percent >= 1f;
            if (animOut)
            {
                ship.localPosition = _points[_points.Length - 1];
                ship.localRotation = _rotateTo;
                if (_doStop)
                {
                    speed = 0;
                }
                done = true;
            }
            else
            {
                ship.localPosition = GetPoint(_percent);
                var dir = GetDirection(_percent);
                var q = Quaternion.LookRotation(dir);
                dir = q.eulerAngles;
                // eulerAngles gives 0..360, so pitch is made signed: 340 becomes -20, then clamped
                // to ±MaxRotateX.
                if (dir.x > 180)
                {
                    dir.x = dir.x - 360;
                }

                if (Mathf.Abs(dir.x) > PveShipAnimation2.MaxRotateX)
                {
                    if (dir.x > 0)
                    {
                        dir.x = PveShipAnimation2.MaxRotateX;
                    }
                    else
                    {
                        dir.x = -PveShipAnimation2.MaxRotateX;
                    }

                    q = Quaternion.Euler(dir);
                }

                ship.localRotation = q;

                // Near the end, if the remaining arc is under 0.9 of this frame's step the mover
                // finishes now: 0.05 left with a 0.1 step gives 0.5.
                if ((_percent > 0.9f) && (_curve.TotalArcLength - _curve.GetDistAtTime(_percent))/dist < 0.9f)
                {
                    animOut = true;
                    done = true;
                    if (_doStop)
                    {
                        speed = 0;
                    }
                }
                else
                {
                    done = _percent > _actionDoneAtPercent;
                }
            }

            if (_needStop && !_doStop)
            {
                // Braking distance at 10 m/s² is v²/(2·10): 8 m/s needs 3.2 units. _percent is a
                // curve parameter, not a length fraction, so the remaining length is an estimate.
                var distMax = speed*speed/20f;
                var distLeft = _curve.TotalArcLength*(1 - _percent);

                if (distLeft <= distMax)
                {
                    _doStop = true;
                }
            }

            return animOut;
        }

        /// <summary>
        /// Maps a parameter over the whole chain to a segment and local t: with 2 segments, 0.75
        /// becomes 1.5, segment 1 (points 3 to 6) at local 0.5; 1 or more means the end of the last
        /// segment.
        /// </summary>
        private Vector3 GetPoint(float t)
        {
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = _points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t)*_curveCount;
                i = (int) t;
                t -= i;
                i *= 3;
            }

            return Bezier.GetPoint(_points[i], _points[i + 1], _points[i + 2], _points[i + 3], t);
        }

        /// <summary>
        /// Same segment mapping as GetPoint, returning the tangent.
        /// </summary>
        private Vector3 GetDirection(float t)
        {
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = _points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t)*_curveCount;
                i = (int) t;
                t -= i;
                i *= 3;
            }

            return Bezier.GetFirstDerivative(_points[i], _points[i + 1], _points[i + 2], _points[i + 3], t);
        }

        public void _DrawGizmos(Transform ship)
        {
        }
    }
}
