/*
 * A struct, but its two Weapon arrays are references, so copies of one record share the same array
 * contents.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.ClanWar
{
	[Dto]
	public struct ClanWarBattleData
	{
		public ObjectId AttackerClan;
		public ObjectId Attacker;
		public ObjectId Defender;
		public ObjectId Battle;
		public int Stars;
		public Weapon[] UsedUnits;
		public Weapon[] ClanUnits;
		public int Logic;
		public int ConfigSignsSum;
	}
}
