/*
 * Spawns an unparented copy of EffectPrefab at this object's world position when Execute is
 * called.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMobDeathExplosion : PveMobDeathEffect
    {
        public GameObject EffectPrefab;

        public override void Execute()
        {
            var ex = Instantiate(EffectPrefab);
            ex.transform.position = transform.position;
        }
    }
}
