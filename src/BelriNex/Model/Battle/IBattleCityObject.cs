/*
 * Extends ICityObject with one read-only BattleObjectType, so callers can branch on the kind of
 * object.
 */
using BelriNex.Model.User;
using System;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
	public interface IBattleCityObject : ICityObject
	{
		BattleObjectType Type { get; }
	}
}
