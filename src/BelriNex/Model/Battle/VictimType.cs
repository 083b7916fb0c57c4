/*
 * Implicit values run from Regular 0 to War 6; inserting a member shifts the later ones.
 */
namespace BelriNex.Model.Battle
{
	public enum VictimType
	{
		Regular,
		Rich,
		Upgraded,
		Revenge,
		BotAttack,
		FakeRevenge,
		War
	}
}
