/*
 * Flight used when the camp's parking spot shifts, and it runs in three phases. First the unit
 * turns in place while keeping its offset from the parking spot. Then it flies to a waypoint that
 * bows sideways off the straight line. Finally it sets _moveToParking and hands control to the
 * base fly Update, which finishes the approach. Camp events during the first two phases either
 * restart the calculation or skip straight to the base phase.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    internal class HomeUnitStateMoveOver : HomeUnitStateFly
    {
        private float _angularSpeedCoeff;
        private float _rotationLeft;
        private Quaternion _targetRotation;
        /// <summary>
        /// The horizontal offset from the unit to the parking spot, captured on entry.
        /// RotateBeforeMove uses it to keep the unit at that same offset.
        /// </summary>
        private Vector3 _distanceToLocalCampPosition;
        private Vector3 _tempWayPoint;
        private bool _moveToParking;

        public HomeUnitStateMoveOver(HomeUnitPositionAndRotationComponent unit) : base(unit) {}

        public override void OnEnter()
        {
            InitCommonParams(Unit.ModelTransform.position);

            if (UnitModel.Camp == null || Unit.CampTransform == null)
            {
                return;
            }

            _distanceToLocalCampPosition = Unit.CampParkingPosition - Unit.ModelTransform.position;
            _distanceToLocalCampPosition.y = 0;

            // This is the offset rotated 90 degrees about y. For example, an offset of (4,0,0)
            // gives (0,0,4), and the waypoint becomes position + (2,0,0) + (0,0,1).
            Vector3 perpendicular = new Vector3(-_distanceToLocalCampPosition.z, 0, _distanceToLocalCampPosition.x);
            _tempWayPoint = Unit.ModelTransform.position + _distanceToLocalCampPosition / 2 + perpendicular / 4f;

            // A zero offset means the unit is already there. Returning here also keeps
            // LookRotation below from receiving a zero direction.
            if (_distanceToLocalCampPosition == Vector3.zero)
            {
                Unit.State = Unit.ParkedState;
                return;
            }

            _targetRotation = Quaternion.LookRotation(_tempWayPoint - Unit.ModelTransform.position);
            _rotationLeft = Quaternion.Angle(Unit.ModelTransform.rotation, _targetRotation);
            // Small turns are slower: a 90° turn gives a coefficient of 0.5, and 180° or more
            // gives 1.
            _angularSpeedCoeff = Mathf.Min(_rotationLeft / 180, 1);

            _tempWayPoint = Unit.SetUnitFlyingHeight(_tempWayPoint);
            _tempWayPoint = Unit.SetUnitFlyingHeight(_tempWayPoint);
            if (!Unit.IsFlying) //not fly yet
            {
                //if not flying or not enter to fly state yet, lerp to its height for transition smoothing 
                float height = Mathf.Lerp(Unit.CampParkingPosition.y, _tempWayPoint.y,
                    Mathf.InverseLerp(0.5f, 5f, _distanceToLocalCampPosition.magnitude));
                // Height blends from parking to flying height as the distance goes from 0.5 to 5.
                // For example, a distance of 2.75 lands halfway; anything under 0.5 stays at
                // parking height.
                _tempWayPoint.y = height;
            }
            _moveToParking = false;
        }

        public override void Update()
        {
            if (_moveToParking)
            {
                base.Update();
                return;
            }

            // _rotationLeft is reduced by the angle actually turned each frame, so the turn phase
            // ends once the entry angle has been used up.
            if (_rotationLeft <= 0)
            {
                MoveToTempPoint(); //move to wp
            }
            else
            {
                RotateBeforeMove(); //User can change camp local position
            }
        }

        private void MoveToTempPoint()
        {
            Vector3 unitRealPos = Unit.ModelTransform.position;
            Vector3 dir = _tempWayPoint - unitRealPos;
            dir.y = 0;
            // When the waypoint is reached horizontally (within 0.01 units), the base Update takes
            // over.
            if (dir.sqrMagnitude < 0.0001f)
            {
                NextWayPoint = Unit.ModelTransform.position; //чтобы следующий полет начинался с текущей позиции
                _moveToParking = true;
                return;
            }
            Move(_tempWayPoint);
            Rotate(dir);
        }

        /// <summary>
        /// This state's OnEnter starts no movement sound, so there is nothing to stop.
        /// </summary>
        public override void OnExit() { }

        private void RotateBeforeMove()
        {
            // Pinning the unit to a fixed offset from the parking spot makes it follow a camp that
            // moves during the turn.
            Unit.ModelTransform.position = Unit.CampParkingPosition - _distanceToLocalCampPosition;
            Quaternion target = _targetRotation;
            if (Unit.IsFlying)
            {
                target = Unit.AddWiggleRotation(target);
            }
            float angle;
            Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, target, out angle, _angularSpeedCoeff);
            _rotationLeft -= angle;
        }

        public override void OnCampChanged()
        {
            Unit.State = Unit.FlyState;
        }

        public override void OnCamp3DModelPositionChanged()
        {
            // Moving the 3D model abandons the rest of the turn or waypoint; the base Update then
            // heads for the new parking position.
            base.OnCamp3DModelPositionChanged();
            if (!_moveToParking)
            {
                NextWayPoint = Unit.ModelTransform.position; //чтобы следующий полет начинался с текущей позиции
                _moveToParking = true;
            }
        }

        public override void OnCampLocalPositionChanged()
        {
            base.OnCampLocalPositionChanged();
            // During the unit's own phases a new local position restarts the whole setup. In the
            // base phase, Update already tracks CampParkingPosition every frame.
            if (!_moveToParking)
            {
                OnEnter();
            }
        }

    }
}
