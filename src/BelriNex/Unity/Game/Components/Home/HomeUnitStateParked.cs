/*
 * Keeps a unit on its camp's parking spot. On entry it snaps there, then each Update turns the
 * model towards the parking rotation, adding wiggle while flying, until the angle measured at
 * entry has been turned through. Moving reports true until that happens. Camp events send the unit
 * elsewhere: a new camp leads to the fly state, and a changed local position leads to the
 * move-over state.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
    internal class HomeUnitStateParked : HomeUnitState
    {
        private bool _moving; //need for rotating to parking when "constructions list" is changed
        private float _rotationLeft;
        private Quaternion _targetRotation;

        public HomeUnitStateParked(HomeUnitPositionAndRotationComponent unit) : base(unit) {}

        public override bool Moving
        {
            get { return _moving; }
        }

        public override void OnEnter()
        {
            if (UnitModel.Camp == null || Unit.CampTransform == null)
            {
                // The fly state itself waits until a camp and its transform exist.
                Unit.State = Unit.FlyState;
                return;
            }

            _targetRotation = Unit.CampParkingRotation;
            // This is counted down by the angle turned each frame rather than re-measured, because
            // the wiggled target keeps changing.
            _rotationLeft = Quaternion.Angle(Unit.ModelTransform.rotation, _targetRotation);

            Unit.ModelTransform.position = Unit.CampParkingPosition;
            _moving = true;
            UpdateRotation();
            // Effects stay on only while the unit is flying.
            Unit.EffectsEnabled = Unit.IsFlying;

            // Applies visibility for the camp's construction status immediately on entry.
            OnCampConstructionChanged();
        }

        public override void Update()
        {
            UpdateRotation();
        }

        public override void OnExit()
        {
            Unit.AddToUpdateList();
        }

        public override void OnCampChanged()
        {
            Unit.State = Unit.FlyState;
        }

        public override void OnCampLocalPositionChanged()
        {
            Unit.State = Unit.MoveOverState;
        }

        public override void OnCamp3DModelPositionChanged()
        {
            // Keeps the unit on the moved model's spot without leaving the parked state.
            Unit.ModelTransform.position = Unit.SetUnitParkingHeight(Unit.CampParkingPosition);
        }

        public override void OnCampConstructionChanged()
        {
            Unit.SetModelActive(!UnitModel.CampUnderConstraction);
        }

        private void UpdateRotation()
        {
            Quaternion target = Unit.CampParkingRotation;
            if (Unit.IsFlying)
            {
                target = Unit.AddWiggleRotation(target);
            }
            float rotation;
            Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, target, out rotation);
            _rotationLeft -= rotation;

            if (Unit.IsFlying)
            {
                // While flying, the parking position and height are reapplied every frame.
                Unit.ModelTransform.position = Unit.SetUnitParkingHeight(Unit.CampParkingPosition);
            }

            if (_rotationLeft <= 0)
            {
                _moving = false;
            }
        }
    }
}
