/*
 * Flags: Ground | Air gives 3, and None means neither bit is set.
 */
using System;

namespace BelriNex.Model.Config
{
	[Flags]
	public enum DamageBits
	{
		None = 0,
		Ground = 1,
		Air = 2
	}
}
