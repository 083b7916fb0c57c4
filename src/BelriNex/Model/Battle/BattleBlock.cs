/*
 * Battle enums, three of them bit flags. BattleBlock numbers from 1, so 0 has no name. In
 * BattleFlags, Revenge and Pve combine to 5.
 */
using System;

namespace BelriNex.Model.Battle
{
	public enum BattleBlock
	{
		Attacker = 1,
		Defender = 2,
		Actions = 3,
		Summary = 4
	}
	[Flags]
	public enum BattleFlags
	{
		None = 0,
		Revenge = 1,
		Revenged = 2,
		Pve = 4
	}
	[Flags]
	public enum BattleModelEffects
	{
		Normal = 0,
		BabyDragonRage = 1
	}
	public enum BattleMode
	{
		Battle,
		Replay,
		ServerReplay
	}
	public enum BattleObjectType
	{
		Bullet,
		Explosion,
		AttackerUnit,
		BldWall,
		BldTower,
		BldResource,
		BldGeneric,
		BldTrap,
		Spell,
		Obstacle,
		DefenderUnit
	}
	/// <summary>
	/// BattleSide numbers Defender 1 and Attacker 2, the reverse of BattleBlock, so casting between
	/// the two swaps the sides.
	/// </summary>
	public enum BattleSide
	{
		None,
		Defender,
		Attacker
	}
}
