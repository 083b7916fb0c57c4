/*
 * A single Tick method that receives an int tick.
 */
namespace BelriNex.Model.Battle
{
	public interface IBattleBehaviour
	{
		void Tick(int tick);
	}
}
