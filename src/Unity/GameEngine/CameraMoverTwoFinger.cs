/*
 * Classifies a two-finger gesture as scale, tilt or rotate and applies it through CameraMoverInfo.
 * Each Update first runs Precalc to derive distances, per-finger offsets and centres from the
 * initial and current touch positions. While Idle, once the fingers have moved past the click
 * area, DetectState scores the three gestures and may pick one. Until a gesture is picked,
 * rotation and zoom are both applied; the Scale and Rotate states keep doing that, and Tilt
 * applies only tilt. When the fingers rest for more than four frames after a pick, the start
 * positions are rebased and the state returns to Idle.
 */
using Common.Nexus;
using UnityEngine;
using Unity.Utils;

namespace Unity.GameEngine
{
    internal class CameraMoverTwoFinger : CameraMoverState
    {
        readonly CameraMoverInfo _info;

        TwoFingerState _state;

        float _prevAngle = 0; // in degrees
        /// <summary>
        /// Finger distance at the last applied zoom. It is reset to the starting distance on the
        /// first frame and after a rebase.
        /// </summary>
        float _prevMagnitude = 1.0f;

        bool _initedTilt;

        bool _movedTilt;

        Vector2 _prevPositionTilt;

        Vector2 _initialDelta;
        Vector2 _currentDelta;

        Vector2 _d0;
        Vector2 _d1;

        Vector2 _initialCenter;
        Vector2 _currentCenter;

        float _maxDx;
        float _currentMagnitude;
        float _initialMagnitude;
        float _delta0Magnitude;
        float _delta1Magnitude;
        float _sumMovement;
        float _sumMovementPixels;

        /// <summary>
        /// Where the fingers were last seen moving, and on which frame; used to detect resting
        /// fingers once a gesture is picked.
        /// </summary>
        Vector2 _lastPos0;
        Vector2 _lastPos1;
        int _lastPosFrame;

        int _frames;
 
        public CameraMoverTwoFinger(CameraMoverInfo info)
        {
            _info = info;
            _frames = 0;
            _lastPos0 = _info[0].InitialScreenPos;
            _lastPos1 = _info[1].InitialScreenPos;
            _lastPosFrame = 0;
        }

        public override bool MovingState
        {
            get
            {
                return false;
            }
        }

        public override void Update()
        {
            bool firstFrame = _frames == 0;

            if (_state != TwoFingerState.Idle)
            {
                // Movement past the click area from the remembered positions refreshes them along
                // with the frame number.
                if ((_lastPos0 - _info[0].CurrentScreenPos).SqrMagnitude() > UiEngine.ClickAreaSqr() ||
                    (_lastPos1 - _info[1].CurrentScreenPos).SqrMagnitude() > UiEngine.ClickAreaSqr())
                {
                    _lastPos0 = _info[0].CurrentScreenPos;
                    _lastPos1 = _info[1].CurrentScreenPos;
                    _lastPosFrame = _frames;
                }
                else if (_frames - _lastPosFrame > 4)
                {
                    _info.UpdateInitialPos(true);
                    _lastPos0 = _info[0].InitialScreenPos;
                    _lastPos1 = _info[1].InitialScreenPos;
                    _prevAngle = 0;
                    _state = TwoFingerState.Idle;
                    firstFrame = true;
                }
            }

            Precalc();
            // The zoom baseline becomes the starting finger distance, so the first DoScale
            // compares against it.
            if (firstFrame)
            {
                _prevMagnitude = _initialMagnitude;
            }

            _frames++;
            // Scoring starts only after the combined travel exceeds the click area in pixels, and
            // only while Idle, so a gesture that has been picked is not scored again.
            if (_sumMovementPixels > UiEngine.ClickArea() && _state == TwoFingerState.Idle)
            {
                DetectState();
            }

            if (_state != TwoFingerState.Idle)
            {
                Perform();
            }
            else
            {
                ScaleAndRotate();
            }
        }

        /// <summary>
        /// Every scoring and Do method reads these fields, so this must run first in each Update.
        /// Example: travel of 30 px and 20 px on a 1000 px screen gives _sumMovement 0.05.
        /// </summary>
        void Precalc()
        {
            _initialDelta = _info[0].InitialScreenPos - _info[1].InitialScreenPos;
            _currentDelta = _info[0].CurrentScreenPos - _info[1].CurrentScreenPos;

            _d0 = _info[0].CurrentScreenPos - _info[0].InitialScreenPos;
            _d1 = _info[1].CurrentScreenPos - _info[1].InitialScreenPos;

            _currentCenter = (_info[0].CurrentScreenPos + _info[1].CurrentScreenPos) * 0.5f;
            _initialCenter = (_info[0].InitialScreenPos + _info[1].InitialScreenPos) * 0.5f;

            _maxDx = Mathf.Max(Mathf.Abs(_d0.x), Mathf.Abs(_d1.x));

            _currentMagnitude = _currentDelta.magnitude;
            _initialMagnitude = _initialDelta.magnitude;

            _delta0Magnitude = _d0.magnitude;
            _delta1Magnitude = _d1.magnitude;

            _sumMovementPixels = _delta0Magnitude + _delta1Magnitude;
            _sumMovement = _sumMovementPixels / Screen.height;
        }

        /// <summary>
        /// Scores near 1 when the summed finger travel equals the change in finger distance, as in
        /// a pure pinch. Example: both fingers move 20 px apart, so r = 40 / 40 = 1 and the score
        /// is 1. If the distance hardly changes, r grows and the score falls to 0.
        /// </summary>
        float ScaleProbability()
        {
            float r = (_delta0Magnitude + _delta1Magnitude) / Mathf.Max(1.0f, Mathf.Abs(_initialMagnitude - _currentMagnitude));
            float scaleProbability = Mathf.Max(0, 1.0f - Mathf.Abs(1.0f - r));
            return scaleProbability;
        }

        float RotateProbability()
        {
            // The score is 0.06 per degree the finger-to-finger vector has turned. Example: 10
            // degrees gives 0.6 before the corrections below.
            float angle = Mathf.Abs(VectorUtils.SignedAngle(_initialDelta, _currentDelta));
            float rotateProbability = angle * 0.06f;

            float angleProbabilityCorrection;

            // decrease angle maxProbability if center moved
            float centerShift = (_currentCenter - _initialCenter).magnitude;
            float maxDelta = Mathf.Max(_delta0Magnitude, _delta1Magnitude);
            // DetectState calls this only when travel exceeds 0.02 of screen height, so maxDelta
            // is positive here.
            angleProbabilityCorrection = centerShift / maxDelta;
            rotateProbability *= (1 - angleProbabilityCorrection * angleProbabilityCorrection);

            // decrease angle maxProbability if distance between fingers is changing
            angleProbabilityCorrection = Mathf.Max(1, Mathf.Abs(_initialMagnitude - _currentMagnitude)) / (_delta0Magnitude + _delta1Magnitude);
            rotateProbability *= (1 - angleProbabilityCorrection * angleProbabilityCorrection);

            return rotateProbability;
        }

        float TiltProbability()
        {
            // if fingers moves to different directions - no tilt probability
            if (_d0.y * _d1.y <= 0)
            {
                // This branch is also taken when either vertical offset is zero, so the ratios
                // below never divide by zero.
                return 0f;
            }

            // не подходит, если направления очень непараллельны 
            float parallelKoeff = Mathf.Min(Mathf.Abs(1.0f - _d0.y/_d1.y), Mathf.Abs(1.0f - _d1.y/_d0.y));
            float tiltProbability = Mathf.Max(0, 1.0f - parallelKoeff * parallelKoeff);

            // не подходит, если есть сильный дрейф в х-координате
            parallelKoeff = _maxDx / Mathf.Max(1, Mathf.Abs(_d0.y + _d1.y) / 2);
            tiltProbability *= Mathf.Max(0, 1 - parallelKoeff * parallelKoeff * parallelKoeff);

            // не подходит, если расстояние между пальцами меняется
            parallelKoeff = Mathf.Max(1, Mathf.Abs(_initialMagnitude - _currentMagnitude)) / (_delta0Magnitude + _delta1Magnitude);
            tiltProbability *= (1 - parallelKoeff * parallelKoeff * parallelKoeff);

            // Halving means a tilt needs twice the raw score to pass the same comparisons in
            // DetectState.
            tiltProbability *= 0.5f;

            return tiltProbability;
        }

        void DetectState()
        {
            // Travel of 0.02 of screen height or less leaves the state Idle, and the next frame
            // tries again.
            if (_sumMovement <= 0.02)
            {
                return;
            }

            float scaleProb = ScaleProbability();

            float rotProb = RotateProbability();

            float tiltProb = TiltProbability();

            // Multiplying every score by 100 leaves the ratio tests unchanged and only makes the
            // fixed 0.2 threshold easier to pass.
            if (_sumMovement > 0.05)
            {
                scaleProb *= 100.0f;
                rotProb *= 100.0f;
                tiltProb *= 100.0f;
            }

            // A gesture wins only if it is unlocked, above 0.2 and more than twice each other
            // score. If none qualifies, the state stays Idle.
            if (!_info.LockScale && scaleProb > 0.2f && scaleProb > rotProb * 2 && scaleProb > tiltProb * 2)
            {
                _state = TwoFingerState.Scale;                
            }
            else if (!_info.LockTilt && tiltProb > 0.2f && tiltProb > rotProb * 2 && tiltProb > scaleProb * 2)
            {
                _state = TwoFingerState.Tilt;
            }
            else if (!_info.LockRotate && rotProb > 0.2f && rotProb > tiltProb * 2 && rotProb > scaleProb * 2)
            {
                _state = TwoFingerState.Rotate;
            }
        }

        /// <summary>
        /// Used both while Idle and for the Scale and Rotate states, so either of those states
        /// still applies both motions, subject to the lock flags.
        /// </summary>
        void ScaleAndRotate()
        {
            if (!_info.LockRotate)
            {
                DoRotate();
            }

            if (!_info.LockScale)
            {
                DoScale(false);
            }
        }

        void Perform()
        {
            if (_state == TwoFingerState.Scale)
            {
                ScaleAndRotate();
            }
            else if (_state == TwoFingerState.Tilt)
            {
                DoTilt();
            }
            else if (_state == TwoFingerState.Rotate)
            {
                ScaleAndRotate();
            }
        }

        /// <summary>
        /// Works like the three-finger tilt, but tracks the midpoint of the two fingers and has its
        /// own first-frame and moved flags.
        /// </summary>
        void DoTilt()
        {
            if (!_initedTilt)
            {
                _initedTilt = true;
                _prevPositionTilt = _currentCenter;
            }
            else
            {
                float tilt = (_currentCenter - _prevPositionTilt).y / Screen.height * 100f;
                if (_movedTilt || Mathf.Abs(tilt) > 0.2)
                {
                    _info.Tilt(tilt);
                    _prevPositionTilt = _currentCenter;
                    _movedTilt = true;
                    CameraMover.UglyCheckTutorialVerticalRotation = false;
                }
            }
        }

        void DoScale(bool screenCenter)
        {
            // Example: a finger distance that grows from 200 px to 220 px gives 1.1.
            float relation = Relation(_prevMagnitude, _currentMagnitude);

            // Ratios within 0.003 of 1 are skipped and the baseline is kept, so a slow pinch
            // builds up until it passes. The shown call passes false, so Zoom is used.
            if (!relation.IsZero() && Mathf.Abs(relation - 1) > 0.003f)
            {
                if (screenCenter)
                {
                    _info.ZoomCenter(relation);
                }
                else
                {
                    _info.Zoom(relation);
                }

                _prevMagnitude = _currentMagnitude;
            }
        }

        void DoRotate()
        {
            // The change in signed angle since the last applied angle is applied as the rotation.
            // Changes of 0.1 or less are held back so they build up.
            float angle = VectorUtils.SignedAngle(_initialDelta, _currentDelta);
            if (Mathf.Abs(_prevAngle - angle) > 0.1)
            {
                _info.Rotate(_prevAngle - angle);
                _prevAngle = angle;
                CameraMover.UglyCheckTutorialRotation = false;
            }
        }

        static float Relation(float initial, float current)
        {
            float relation = initial;
            // When IsZero holds for initial, initial itself is returned, and DoScale's IsZero
            // check then skips the zoom.
            if (!initial.IsZero())
            {
                relation = current / initial;
            }

            return relation;
        }

        public override void Release()
        {
        }
    }
}
