/*
 * Two shooter slots, Main as 0 and Super as 1; Main is the default value.
 */
namespace BelriNex.Model.Battle
{
	public enum Shooter
	{
		Main,
		Super
	}
}
