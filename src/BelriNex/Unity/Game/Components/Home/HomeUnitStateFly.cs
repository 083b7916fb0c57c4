/*
 * Flies a home unit towards its camp's parking position and hands it to the parked state once it
 * arrives. Each Update recomputes the target and picks a waypoint. While the unit is flying or
 * already near the camp, the waypoint is the parking spot itself. Otherwise the unit advances one
 * unit at a time and steers around the corners of any city object that the next step would land
 * on. A shared speed coefficient scales both movement and turning; it ramps up while travelling
 * and back down while landing. OnEnter starts the movement sound and OnExit stops it, and
 * HomeUnitStateMoveOver reuses InitCommonParams, Move and Rotate.
 */
using Common.Geometry;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    internal class HomeUnitStateFly : HomeUnitState
    {
        /// <summary>
        /// The speed coefficient stays between these two bounds: 0.6 while starting or landing, and
        /// 1 at cruise.
        /// </summary>
        private const float SpeedCoeffMin = 0.6f;
        private const float SpeedCoefMax = 1;
        /// <summary>
        /// This is compared against a squared horizontal distance, so landing begins within 2 units
        /// of the parking spot, ignoring height.
        /// </summary>
        private const float LandingRadiusSqr = 4;

        /// <summary>
        /// Recomputed on every Update that reaches the landing check. While it is set, Move aims at
        /// the minimum speed and Rotate skips pitch.
        /// </summary>
        private bool _landing;

        /// <summary>
        /// Protected so a subclass can seed it with the current position before it starts calling
        /// base Update.
        /// </summary>
        protected Vector3 NextWayPoint;
        private float _speedCoeff = SpeedCoeffMin;

        public HomeUnitStateFly(HomeUnitPositionAndRotationComponent unit) : base(unit) {}

        public override void OnEnter()
        {
            // Seeding the waypoint with the current position makes the first stepwise Update find
            // it within 0.2 units, so a fresh step is chosen at once.
            InitCommonParams(Unit.ModelTransform.position);

            Share.SoundManager.PlayUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index,
               View.View2Model(Unit.ModelTransform.position));
        }

        protected void InitCommonParams(Vector3 nextwaypoint)
        {
            _landing = false;
            NextWayPoint = nextwaypoint;
            _speedCoeff = SpeedCoeffMin;
            Unit.EffectsEnabled = true;
        }

        public override void Update()
        {
            CampBuilding camp = UnitModel.Camp;
            // Without a camp or its transform the unit stays put, and Update does nothing until
            // both exist.
            if (camp == null || Unit.CampTransform == null)
            {
                return;
            }

            Vector3 targetPos = Unit.CampParkingPosition;
            Vector3 distanceToCamp = targetPos - Unit.ModelTransform.position;
            // This uses the full 3D distance, 0.01 units, so the unit parks only once it is also
            // at parking height.
            if (distanceToCamp.sqrMagnitude < 0.0001f)
            {
                Unit.State = Unit.ParkedState;
                return;
            }

            // Hides the model while the camp is under construction and the unit is over the camp's
            // rectangle in model coordinates.
            Unit.SetModelActive(!(UnitModel.CampUnderConstraction &&
                                  camp.Rect().Contains(View.View2Model(Unit.ModelTransform.position))));

            // Height is dropped for the landing test. For example, an offset of (1.5, 5, 1) gives
            // 1.5² + 1² = 3.25 <= 4, so the unit is landing.
            distanceToCamp.y = 0;
            _landing = distanceToCamp.sqrMagnitude <= LandingRadiusSqr;

            if (Unit.IsFlying || _landing)
            {
                NextWayPoint = targetPos;
            }
            else
            {
                // The stepwise path keeps its waypoint until the unit comes within 0.2 units (0.04
                // squared), then picks the next one-unit step.
                float sqrMagnitude = (NextWayPoint - Unit.ModelTransform.position).sqrMagnitude;
                const float minDistance = 0.2f;
                const float minDistanceSqr = minDistance * minDistance;
                if (sqrMagnitude <= minDistanceSqr)
                {
                    SetNextWayPoint(distanceToCamp);
                }
                // The flying height is reapplied every frame, even when the waypoint has not
                // changed.
                NextWayPoint = Unit.SetUnitFlyingHeight(NextWayPoint);

                // On this path the model turns to face the waypoint, not the camp.
                distanceToCamp = NextWayPoint - Unit.ModelTransform.position;
            }

            Move(NextWayPoint);
            // The offset carries height on the stepwise path, so it is flattened here so that
            // rotation stays horizontal.
            distanceToCamp.y = 0;
            Rotate(distanceToCamp);
        }

        protected void Rotate(Vector3 dir)
        {
            // A near-zero direction falls back to identity instead of calling LookRotation on a
            // zero vector. Wiggle, bank and optional pitch are then layered on top, and the turn
            // rate scales with the speed coefficient.
            Quaternion rotation = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir) : Quaternion.identity;
            rotation = Unit.AddWiggleRotation(rotation);
            rotation = Unit.AddBankRotation(rotation);
            if (!_landing)
            {
                rotation = Unit.AddPitchRotation(rotation);
            }
            Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, rotation, _speedCoeff);
        }

        protected void Move(Vector3 point)
        {
            // Moves at most 0.02 per call, so going from 0.6 to 1 takes 20 Updates.
            _speedCoeff = Mathf.MoveTowards(_speedCoeff, _landing ? SpeedCoeffMin : SpeedCoefMax, 0.02f);
            Unit.MoveTowards(point, _speedCoeff);
        }

        private void SetNextWayPoint(Vector3 distanceToCamp)
        {
            // Proposes a one-unit step towards the camp on the horizontal plane. The step is kept
            // if its point is empty or is this unit's own camp; otherwise the waypoint becomes a
            // corner of the overlapped object's rectangle.
            distanceToCamp.y = 0;
            Vector3 dir = distanceToCamp.normalized;

            Vector3 modelPosition = Unit.ModelTransform.position;
            NextWayPoint = modelPosition + dir;

            ICityObject overlapedObject = Unit.GetCityObjectOverPoint(NextWayPoint);
            if (overlapedObject == null) //точка пустая
            {
                return;
            }

            if (overlapedObject is CampBuilding && ReferenceEquals((CampBuilding) overlapedObject, UnitModel.Camp))
            {
                return;
            }

            // The signs of the direction to the camp choose which of two corners to pass by when
            // the unit is not already level with an edge.
            bool dirPlusX = distanceToCamp.x > 0;
            bool dirMinusZ = distanceToCamp.z < 0;

            Vector3 distanceToFlyObject = modelPosition - View.Model2View(overlapedObject.Position);
            FRect fRect = FRect.FromCenterAndSize(overlapedObject.Position, overlapedObject.Size);

            // p1 is the rectangle's left-bottom corner. p2 replaces X with X2, p3 also replaces Y
            // with Y2, and p4 puts X back to X1, so p1→p2→p3→p4 walks the rectangle's edges.
            FVector v = fRect.LeftBottomCorner;
            Vector3 p1 = View.Model2View(v);
            v.X = fRect.X2;
            Vector3 p2 = View.Model2View(v);
            v.Y = fRect.Y2;
            Vector3 p3 = View.Model2View(v);
            v.X = fRect.X1;
            Vector3 p4 = View.Model2View(v);

            // The dominant axis of the unit's offset from the obstacle's centre tells which side
            // it is on. If the unit is already within 0.2 of a corner's coordinate, it slides
            // along that edge to the neighbouring corner. For example, when it is level with p3 it
            // goes to p4, which lies on the same Y2 edge.
            if (Mathf.Abs(distanceToFlyObject.x) > Mathf.Abs(distanceToFlyObject.z))
            {
                if (distanceToFlyObject.x >= 0)
                {
                    if (Mathf.Abs(modelPosition.z - p3.z) <= 0.2f)
                    {
                        NextWayPoint = p4;
                    }
                    else if (Mathf.Abs(modelPosition.z - p2.z) <= 0.2f)
                    {
                        NextWayPoint = p1;
                    }
                    else
                    {
                        NextWayPoint = dirMinusZ ? p2 : p3;
                    }
                }
                else
                {
                    if (Mathf.Abs(modelPosition.z - p4.z) <= 0.2f)
                    {
                        NextWayPoint = p3;
                    }
                    else if (Mathf.Abs(modelPosition.z - p1.z) <= 0.2f)
                    {
                        NextWayPoint = p2;
                    }
                    else
                    {
                        NextWayPoint = dirMinusZ ? p1 : p4;
                    }
                }
            }
            else
            {
                // This mirrors the branch above with the axes swapped: x-coordinates are matched
                // against corners and dirPlusX picks the corner.
                if (distanceToFlyObject.z >= 0)
                {
                    if (Mathf.Abs(modelPosition.x - p3.x) <= 0.2f)
                    {
                        NextWayPoint = p2;
                    }
                    else if (Mathf.Abs(modelPosition.x - p4.x) <= 0.2f)
                    {
                        NextWayPoint = p1;
                    }
                    else
                    {
                        NextWayPoint = dirPlusX ? p3 : p4;
                    }
                }
                else
                {
                    if (Mathf.Abs(modelPosition.x - p2.x) <= 0.2f)
                    {
                        NextWayPoint = p3;
                    }
                    else if (Mathf.Abs(modelPosition.x - p1.x) <= 0.2f)
                    {
                        NextWayPoint = p4;
                    }
                    else
                    {
                        NextWayPoint = dirPlusX ? p2 : p1;
                    }
                }
            }
        }

        public override void OnSceneActivated(float inactiveTime = 0f)
        {
            // After 40 or more of inactive time the unit skips the rest of the flight and parks
            // directly.
            if (inactiveTime >= 40)
            {
                Unit.State = Unit.ParkedState;
            }
        }

        public override void OnExit()
        {
            // Uses the same description id and index that started the sound in OnEnter.
            Share.SoundManager.StopUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index);
        }
    }

}
