/*
 * Abstract base for spell objects in a battle. The constructor looks up the spell's config entry
 * by index and records its level, position and the tick it was cast on. The overrides make every
 * spell a zero-size object on the attacker side that is always alive and always ticking.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	public abstract class BattleSpell : BattleObject
	{
		protected BattleSpell(Battle battle, int description, int level, FVector pos)
		{
			Description = battle.Config.Spell[description];
			Level = level;
			// The cast tick comes from the battle clock, so a spell's age is the current tick
			// minus StartTick.
			StartTick = battle.CurrentTick;
			Battle = battle;
			Position = pos;
		}

		public override FSize Size
		{
			get { return new FSize(0, 0, true); }
		}

		public override BattleObjectType Type
		{
			get { return BattleObjectType.Spell; }
		}

		public override bool Alive
		{
			get { return true; }
		}

		public override BattleSide Side
		{
			get { return BattleSide.Attacker; }
		}

		public SpellDescription Description { get; private set; }
		public int Level { get; private set; }
		public int StartTick { get; private set; }

		public override bool Ticking
		{
			get { return true; }
		}
	}
}
