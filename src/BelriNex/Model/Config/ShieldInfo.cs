/*
 * A price with a TimeSpan cooldown, both zero when unset.
 */
using System;

namespace BelriNex.Model.Config
{
	public struct ShieldInfo
	{
		public int Price;
		public TimeSpan Cooldown;
	}
}
