/*
 * Counts and grants reached through IQuestContext.PveContext, which quest conditions receive in
 * Invoke. CountBuilding takes an int array of description ids, a level and an incomplete flag.
 * GenerateFlyers takes an array of int-to-int pairs.
 */
using Common.Geometry;
using BelriNex.Model.Types;
using Common.Nexus;
using BelriNex.Model.User;
using System;
using System.Collections.Generic;

namespace BelriNex.Model.Config
{
	public interface IPveContextBase
	{
		bool HasName { get; }
		int PvpAttacks { get; }
		int FlyersRemoved(bool withIncomplete);
		int CountArmy(bool withQueues);
		int CountBuilding(int[] descriptions, int level, bool allowIncomplete);
		int RobotsWave();
		void GiveUnits(int description, int level, int count);
		void GiveShield(TimeSpan duration);
		void GenerateFlyers(KeyValuePair<int, int>[] flyers);
	}
}
