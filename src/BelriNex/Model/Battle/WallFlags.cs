using System;

namespace BelriNex.Model.Battle
{
	/// <summary>
	/// Bits of the half-cell wall grid: a wall stands here, or one stood next to it.
	/// </summary>
	[Flags]
	public enum WallFlags
	{
		Wall = 1,
		WallNear = 2
	}
}
