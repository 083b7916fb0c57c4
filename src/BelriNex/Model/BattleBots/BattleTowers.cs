/*
 * Builds the building set for defensive towers and answers questions about them: whether a point
 * lies in range of given tower kinds, whether kinds are wiped out, and a weighted count of air,
 * sniper and sungun towers. Turret description ids are read from the config once and used as keys
 * into Infos.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using System.Collections.Generic;

namespace BelriNex.Model.BattleBots
{
	class BattleTowers : BattleBuildingSet
	{
		// cached description ids (for performance!)
		readonly int _mortarId;
		readonly int _sungunId;
		readonly int _airTowerId;
		readonly int _sniperId;
		readonly int _cannonId;

		public BattleTowers(BuildingConfig config, List<BattleObject> towers)
			: base(towers)
		{
			_mortarId = config[SpecialBuilding.TurretMortar].DescriptionId;
			_sniperId = config[SpecialBuilding.TurretSniper].DescriptionId;
			_sungunId = config[SpecialBuilding.TurretSungun].DescriptionId;
			_airTowerId = config[SpecialBuilding.TurretAir].DescriptionId;
			_cannonId = config[SpecialBuilding.TurretCannon].DescriptionId;
		}

		public override IBuildingInfo Empty { get { return TowerInfo.Empty; } }
		protected override IBuildingInfo GetBuildingInfo(BattleBuilding bld, BattleBuilding nextBld)
		{
			return bld.Description.DescriptionId == _mortarId
				? new MortarInfo(bld, nextBld)
				: (IBuildingInfo)new TowerInfo(bld, nextBld);
		}

		#region ranges

		/// <summary>
		/// Only live towers are checked, since destroyed ones leave Infos.
		/// </summary>
		bool InTowersRange(int descId, FVector pos)
		{
			if (Infos.TryGetValue(descId, out Tmp))
				for (int i = 0; i < Tmp.Count; i++)
					if (((TowerInfo)Tmp[i]).InRange(pos)) return true;
			return false;
		}

		public bool InSplashTowerRange(FVector pos)
		{
			return InTowersRange(_mortarId, pos) || InTowersRange(_sungunId, pos);
		}

		public bool InSniperAndAirTowersRange(FVector pos)
		{
			return InTowersRange(_sniperId, pos) || InTowersRange(_airTowerId, pos);
		}

		public bool InSungunRange(FVector pos)
		{
			return InTowersRange(_sungunId, pos);
		}

		#endregion

		#region destroyed

		public bool LandTowersDestroyed()
		{
			// True once no cannon or mortar entry remains, because OnBuildingDestroyed removes a
			// description id together with its last building.
			return !Infos.ContainsKey(_cannonId) && !Infos.ContainsKey(_mortarId);
		}

		public bool AntiAirTowersDestroyed()
		{
			return !Infos.ContainsKey(_airTowerId);
		}

		#endregion
		
		#region weight
		void AddTowersWeight(int descId, int weight, ref int res)
		{
			if (Infos.TryGetValue(descId, out Tmp))
				res += Tmp.Count * weight;
		}

		public int AirTowersWeight()
		{
			int weight = 0;
			// Example: 1 air, 2 sniper and 3 sungun towers give 4 + 4 + 3 = 11.
			AddTowersWeight(_airTowerId, 4, ref weight);
			AddTowersWeight(_sniperId, 2, ref weight);
			AddTowersWeight(_sungunId, 1, ref weight);
			return weight;
		}

		#endregion
	}
}
