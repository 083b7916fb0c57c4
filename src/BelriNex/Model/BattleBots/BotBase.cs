using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.BattleBots
{
	/// <summary>
	/// Drives a battle for a computer attacker: Start (after the battle's Init) indexes the
	/// weapons and starts the battle, each Tick lets the bot act and then ticks the battle, and
	/// BattleDone is raised once when the battle completes.
	/// </summary>
	public abstract class BotBase
	{
		/// <summary>
		/// Weapon index of each unit description the attacker brought.
		/// </summary>
		protected readonly Dictionary<int, int> UnitIndex = new Dictionary<int, int>();
		protected readonly bool Debug;
		private bool _started;
		private bool _done;

		protected BotBase(Battle.Battle battle, bool debug)
		{
			Battle = battle;
			Debug = debug;
			battle.OnDone += Done;
		}

		public Battle.Battle Battle { get; private set; }

		/// <summary>
		/// Total weight of the units at the start.
		/// </summary>
		public int InitialWeight { get; private set; }

		public event Action BattleDone;

		public virtual void Start()
		{
			if (_started)
				return;
			_started = true;
			var weapons = Battle.Weapons;
			for (var i = 0; i != weapons.Length; i++)
			{
				if (weapons[i].Type != WeaponType.Unit || UnitIndex.ContainsKey(weapons[i].DescriptionId))
					continue;
				UnitIndex[weapons[i].DescriptionId] = i;
			}
			foreach (var w in weapons)
				if (w.Type == WeaponType.Unit)
					InitialWeight += Battle.Config.Unit[w.DescriptionId].Weight * w.Count;
			Battle.Start();
		}

		public void Tick()
		{
			if (!_started)
				Start();
			if (Battle.Stopped)
				return;
			DoTick();
			Battle.Tick();
		}

		protected abstract void DoTick();

		protected bool HasUnit(int descriptionId)
		{
			int index;
			return UnitIndex.TryGetValue(descriptionId, out index) && Battle.Weapons[index].Count > 0;
		}

		protected static FRect CellRect(Vector cell)
		{
			return FRect.FromOffsetAndSize(new FVector(cell), new FSize(1, 1, false));
		}

		protected static FRect CellRect(FVector point)
		{
			return CellRect(point.ToVector());
		}

		private void Done()
		{
			if (_done)
				return;
			_done = true;
			if (BattleDone != null)
				BattleDone();
		}
	}
}
