/*
 * Extension that takes an instance of a prefab from the shared UI pool, passing the pool growth
 * count straight through.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class PoolUtils
    {
        public static GameObject GetFromUiPool(this GameObject prefab, int icreasePoolIfEmpty = 0)
        {
            return Share.Pools.UiPool.GetFromPool(prefab, icreasePoolIfEmpty);
        }

    }
}
