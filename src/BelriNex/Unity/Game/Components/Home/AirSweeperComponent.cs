/*
 * Turns an air sweeper's model to match its building's mode in the home view. Nothing happens
 * while there is no model or no building, or while the building is under construction. A warning
 * is logged if the model lacks the controller. The static helpers supply the default mode and
 * convert a mode into a heading angle.
 */
using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
    public class AirSweeperComponent : BuildingWithModeComponentBase
    {
        public AirSweeperComponent(IBuildingWithMode building, ObjectComponent modelComponent)
            : base(building, modelComponent) { }

        public override void UpdateMode()
        {
            if (ModelComponent != null
                && ModelComponent.Model != null
                && Building != null
                && !Building.UnderConstruction)
            {
                var sweeper = ModelComponent.Model.GetComponent<AirSweeperControllerUnity>();
                if (sweeper != null)
                {
                    sweeper.Rotate(GetAirSweeperMode(Building));
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Undefined AirSweeperControllerUnity at " + ModelComponent.Model.FullName(), ModelComponent.Model);
                }
            }
        }

        public static int GetAirSweeperMode(IBuildingWithMode building)
        {
            // Without a building, mode 5 is used.
            return building != null ? building.Mode : 5;
        }

        public static float GetAirSweeperAngle(int mode)
        {
            // Eight modes spaced 45 degrees apart: mode 0 gives 90, mode 2 gives 0, and mode 5
            // gives -135.
            return 90f - mode*360f/8f;
        }
    }
}
