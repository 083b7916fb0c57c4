/*
 * Flag bits start at 4, so 1 and 2 are not members of this enum, and 0 has no name.
 */
using System;

namespace BelriNex.Model.Config
{
	[Flags]
	public enum DefenderBuildingFlags
	{
		UnderConstruction = 4,
		Gold = 8,
		Steam = 16,
		Disarmed = 32,
		Mode = 64
	}
}
