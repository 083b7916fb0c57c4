/*
 * Holds the game's object pool managers. Only the UI pool is made here, under a hidden child of
 * the canvas; the battle, home and pve pools are public fields that stay null until set elsewhere.
 * GetPoolManager maps a pool kind to one of those three.
 */
using Common;
using BelriNex.Model.Pve;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui.Common;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class Pools
    {
		public BattlePoolManager BattlePool;
		public PoolManager HomePool;
		public PoolManager PvePool;

		public readonly PoolManager UiPool;

        public Pools(UiCanvas canvas)
        {
            var uiPoolObject = new GameObject("UiPool");
            uiPoolObject.transform.SetParent(canvas.transform, false);
            // An inactive parent keeps every pooled UI object under it hidden.
            uiPoolObject.SetActive(false);
            UiPool = new PoolManager(uiPoolObject.transform);
        }

        public PoolManager GetPoolManager(WhatPoolUsing poolType)
        {
            switch (poolType)
            {
                case WhatPoolUsing.Battle:
                    return BattlePool;
                case WhatPoolUsing.Home:
                    return HomePool;
                case WhatPoolUsing.Pve:
                    return PvePool;
                default:
                    // The UI pool cannot be reached through this switch; other values give null.
                    return null;
            }
        }
    }

}
