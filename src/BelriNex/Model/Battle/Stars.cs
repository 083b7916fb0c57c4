/*
 * Flag bits, so a value with all three set holds HalfDamage, HQ and FullDamage as 7.
 */
using System;

namespace BelriNex.Model.Battle
{
	[Flags]
	public enum Stars
	{
		None = 0,
		HalfDamage = 1,
		HQ = 2,
		FullDamage = 4,
	}
}
