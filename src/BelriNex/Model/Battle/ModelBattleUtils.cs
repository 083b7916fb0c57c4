/*
 * Battle-aware lookups of a unit's primary target and ranges: piranha units in fake bot battles
 * get overridden values, and every other case returns the unit description's own values.
 */
using System;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public static class ModelBattleUtils
    {
        #region Public Methods

        public static int UnitPrimaryTarget(this Battle battle, UnitDescription unit)
        {
            if( battle.Fake && unit.IsPiranha())
            {
                if( battle.FakeSetting == FakeSetting.StrongBot)
                {
                    // Counts finished buildings in Battle.Objs.Objs[4] whose VisibleTower is true,
                    // which also holds for buildings without a TowerBehaviour; exactly one gives
                    // 96, any other count 112.
                    var center_hq = battle.Objs.Objs[4].Cast<BattleBuilding>().Count( bb => !bb.UnderConstruction && bb.VisibleTower );
                    return center_hq==1?96:112;
                }
                else if( battle.FakeSetting == FakeSetting.WeakBot )
                {   
                    return battle.DestroyedBuildings!=0? 112 : 96;
                }
            }
            return unit.PrimaryTarget;
        }

        public static FInt UnitAttackRange(this Battle battle, UnitDescription unit)
        {
            if( battle.Fake && unit.IsPiranha() && battle.FakeSetting == FakeSetting.StrongBot)
            {
                return new FInt(4);
            }
            return unit.ModelRange;
        }

        public static FInt UnitShootFromRange(this Battle battle, UnitDescription unit)
        {
            // A zero or negative RealShotRange falls back to UnitAttackRange, so the fake
            // strong-bot range override applies here too.
            if (unit.RealShotRange<=0) 
                return battle.UnitAttackRange(unit);
            return unit.RealShotRange;
        }

        #endregion Public Methods
    }
}
