/*
 * Decides whether a stored battle can still be replayed. The battle needs logic version 10 or
 * later, more than three hours left before it expires, and config signs for buildings, units and
 * spells equal to the caller's current signs.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
	public static class BattleSummaryUtils
	{
		public static readonly ConfigItemId[] BattleConfigs = new ConfigItemId[]
		{
			ConfigItemId.Building,
			ConfigItemId.Unit,
			ConfigItemId.Spell,
		};

		public static bool ReplayAvailable(this BattleSummary summary, uint[] signs, DateTime when)
		{
			return ReplayAvailable(summary.LogicVersion, summary.ConfigSigns, signs, summary.Expires, when);
		}

		public static bool ReplayAvailable(int logicVersion, uint[] configSigns, uint[] signs, DateTime expires, DateTime when)
		{
			if (logicVersion < 10 || when + TimeSpan.FromHours(3) >= expires || configSigns == null)
				return false;
			for (int i = 0; i != BattleConfigs.Length; i++)
			{
				int index = (int) BattleConfigs[i];
				// Both arrays are indexed by ConfigItemId, so signs must be long enough for each
				// index. A record with too few signs fails.
				if (index >= configSigns.Length || signs[index] != configSigns[index])
					return false;
			}
			return true;
		}
	}
}
