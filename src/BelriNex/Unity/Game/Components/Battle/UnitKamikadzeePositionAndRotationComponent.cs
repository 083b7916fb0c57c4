/*
 * Adds no behaviour: position and rotation come entirely from UnitPositionAndRotationComponent,
 * built with the same scene, object and unit.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class UnitKamikadzeePositionAndRotationComponent : UnitPositionAndRotationComponent
    {
        public UnitKamikadzeePositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit)
            : base(scene, obj, unit)
        {
        }
    }
}
