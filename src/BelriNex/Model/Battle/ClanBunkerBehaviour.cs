/*
 * Drives a building that releases the battle's clan defenders one at a time. It counts the
 * defenders on creation and keeps a damage mask of what the remaining non-healers can hit. Each
 * spawn first looks for an attacker unit in reach that one of them can damage, and releases the
 * first match at the building's edge facing that target. Failing that, when defender units are
 * already on the field, it releases the first remaining healer at the building. Each release
 * lowers the count, rebuilds the mask and sets the next spawn a short random delay ahead.
 */
using System;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	class ClanBunkerBehaviour : SpawnerBuildingBehaviour
	{
		private int _clanDefendersLeft;
		public ClanBunkerBehaviour(BattleBuilding building)
			: base(building)
		{
			_clanDefendersLeft = Building.Battle.ClanDefenders.Sum(w => w.Count);
			SetupDamageBits(CalcDamageBits());
		}

		private DamageBits CalcDamageBits()
		{
			var battle = Building.Battle;
			var weapons = battle.ClanDefenders;
			var result = DamageBits.None;
			for (int i = 0; i < weapons.Length; i++)
			{
				var desc = battle.Config.Unit[weapons[i].DescriptionId];
				// Healers add no bits. Each unit contributes its level 1 shooter bits whatever its
				// level.
				if (weapons[i].Count > 0 && !desc.IsHealer())
					result |= desc.Level(1).ShooterDesc.DamageBits;
			}

			return result;
		}

		internal override int Range()
		{
			return 12;
		}

		internal override bool HasUnits()
		{
			return _clanDefendersLeft > 0;
		}

		internal override void Spawn(int tick)
		{
			var battle = Building.Battle;
			if (DamageBits != DamageBits.None)
			{
				// Only a unit target counts. Any other pick becomes null and falls through to the
				// healer pass.
				var target = PickupTarget_Towers(DamageBits, 0, 0) as BattleUnit;
				if (target != null)
				{
					var weapons = battle.ClanDefenders;
					for (int i = 0; i < weapons.Length; i++)
					{
						var desc = battle.Config.Unit[weapons[i].DescriptionId];
						// The unit must deal a kind of damage the target can receive, which is the
						// AND of the two bit masks.
						if (weapons[i].Count > 0 && !desc.IsHealer() && (desc.Level(1).ShooterDesc.DamageBits&target.Description.ReceiveDamageBits) !=0)
						{
							// The spawn point is where the building's perimeter meets the
							// direction of the target, shifted by a random offset of raw size 64.
							var spawn = Building.Rect().PerimeterPoint(target.Position).Rand(FInt.FromRaw(64), Building.Battle.Random);
							battle.UseClanDefender(i, spawn);
							_clanDefendersLeft--;
							DamageBits = CalcDamageBits();
							LastSpawn = tick + RandomUtils.Next(Building.Battle.Random, 6);
							return;
						}
					}
				}
			}

			// Healers are released only while defender units are already on the field.
			if (battle.Objs.HasDefenderUnits())
			{
				var weapons = battle.ClanDefenders;
				for (int i = 0; i < weapons.Length; i++)
				{
					var desc = battle.Config.Unit[weapons[i].DescriptionId];
					if (weapons[i].Count > 0 && desc.IsHealer())
					{
						var spawn = Building.Position.Rand(FInt.FromRaw(64), Building.Battle.Random);
						battle.UseClanDefender(i, spawn);
						_clanDefendersLeft--;
						DamageBits = CalcDamageBits();
						LastSpawn = tick + RandomUtils.Next(Building.Battle.Random, 6);
						return;
					}
				}
			}
		}
	}
}
