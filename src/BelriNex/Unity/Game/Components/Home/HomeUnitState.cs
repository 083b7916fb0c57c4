/*
 * Defines the states used by HomeUnitPositionAndRotationComponent. The component calls each
 * state's OnEnter, its per-frame Update and its OnExit. A state also reports whether the unit is
 * moving, and may react to camp and scene events, which do nothing by default. HomeUnitStateBorn
 * starts the unit's movement sound, then either parks the unit at its camp or spawns it and hands
 * over to the fly state. Ground units coming from a producer first drive out a short way.
 */
using UnityEngine;
using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
    public abstract class HomeUnitState
    {
        protected HomeUnitPositionAndRotationComponent Unit;
        protected UnitAtHome UnitModel;

        protected HomeUnitState(HomeUnitPositionAndRotationComponent unit)
        {
            Unit = unit;
            UnitModel = Unit.UnitModel;
        }

        public abstract void OnEnter();
        public abstract void Update();
        public abstract void OnExit();
        /// <summary>
        /// Defaults to true; the component swaps to the fake model only while this is false.
        /// </summary>
        public virtual bool Moving { get { return true; } }

        public virtual void OnCampChanged()
        { }

        public virtual void OnCampLocalPositionChanged()
        { }

        public virtual void OnCamp3DModelPositionChanged()
        { }

        public virtual void OnCampConstructionChanged()
        { }

        public virtual void OnSceneActivated(float inactiveTime = 0f)
        { }
    }

    
    class HomeUnitStateBorn : HomeUnitState
    {
        private Vector3 _targetPos;

        public HomeUnitStateBorn(HomeUnitPositionAndRotationComponent unit) : base(unit)
        { }

        public override void OnEnter()
        {
            Share.SoundManager.PlayUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index,
                View.View2Model(Unit.ModelTransform.position));

            // A unit already at its camp skips spawning, and this branch adds only flying units to
            // the update list.
            if (UnitModel.AtCamp)
            {
                Unit.ModelTransform.rotation = Unit.CampParkingRotation;
                Unit.State = Unit.ParkedState;
                if (Unit.IsFlying)
                {
                    Unit.AddToUpdateList();
                }
                return;
            }

            Unit.AddToUpdateList();

            var b = Unit.Producer == null;

            Unit.ModelTransform.position = !b ? Unit.ProducerSpawnPosition : Unit.FreeSpawnPosition;
            Unit.EffectsEnabled = true;

            if (!Unit.ModelTransform.gameObject.activeSelf)
            {
                Unit.ModelTransform.gameObject.SetActive(true);
            }

            // Free-spawned units and flying units go straight to the fly state. Ground units from
            // a producer first drive 0.7 units toward -z, facing backward.
            if (b || Unit.IsFlying) // летающим юнитам не надо лететь к падику
            {
                Unit.State = Unit.FlyState;
            }
            else // наземным летим к падику
            {
                _targetPos = Unit.ModelTransform.position;
                _targetPos.z -= 0.7f; // летим на 1.7 метра от падика
                Unit.ModelTransform.rotation = Quaternion.LookRotation(Vector3.back);
            }
        }

        public override void Update()
        {
            Vector3 p = Unit.ModelTransform.position;
            // Counts as arrived within about 0.11 units (squared distance 0.012); otherwise it
            // keeps moving at model speed.
            if ((p - _targetPos).sqrMagnitude <= 0.012)
            {
                Unit.State = Unit.FlyState;
            }
            else
            {
                Unit.MoveTowards(_targetPos);
            }
        }

        public override void OnExit()
        {
            // Stops the sound started in OnEnter. Because OnEnter can switch state itself, this
            // may run before OnEnter returns.
            Share.SoundManager.StopUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index);
        }
    }
}
