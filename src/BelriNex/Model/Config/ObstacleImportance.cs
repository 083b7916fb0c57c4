/*
 * Unimportant is 0, so an unset importance reads as Unimportant.
 */
namespace BelriNex.Model.Config
{
	public enum ObstacleImportance
	{
		Unimportant,
		Important
	}
}
