/*
 * Explicit values from 0 to 12 with no gaps; Building is both 0 and the default.
 */
namespace BelriNex.Model.Config
{
	public enum ConfigItemId
	{
		Building = 0,
		Unit = 1,
		Shop = 2,
		Misc = 3,
		Raid = 4,
		Research = 5,
		Spell = 6,
		Obstacle = 7,
		Pve = 8,
		Achievement = 9,
		Quest = 10,
		Campaign = 11,
		Hero = 12
	}
}
