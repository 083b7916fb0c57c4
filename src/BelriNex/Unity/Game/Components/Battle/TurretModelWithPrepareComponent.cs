/*
 * Building model for turrets that flash when preparing an attack: the constructor subscribes
 * OnPrepareToAttack to the targeting behaviour, Destroy unsubscribes the same handler, and the
 * handler flashes toward the attacked object.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class TurretModelWithPrepareComponent : BuildingModelComponent
    {
        #region Constructors

        public TurretModelWithPrepareComponent(BattleBuilding building, NeighborsController2 neighborsController)
            : base(building, true, neighborsController, building.Battle.HqId)
        {
            var te = building.Behaviour as ITargetingBehaviour;
            if (te != null)
            {
                te.AddEventOnPrepareToAttack(OnPrepareToAttack);
            }
        }

        #endregion

        public override void Destroy()
        {
            base.Destroy();

            // Unsubscribes only if Building is still a BattleBuilding with a targeting behaviour,
            // so the same handler is removed.
            var building = Building as BattleBuilding;
            if (building != null)
            {
                var te = building.Behaviour as ITargetingBehaviour;
                if (te != null)
                {
                    te.RemoveEventOnPrepareToAttack(OnPrepareToAttack);
                }
            }
        }

        /// <summary>
        /// hitTime and bulletType are ignored.
        /// </summary>
        private void OnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType)
        {
            ShowFlash(liveBattleObject);
        }
    }
}
