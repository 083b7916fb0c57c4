/*
 * A UnitAtHome whose DescriptionId always reports -1 instead of reading Description.
 */
namespace BelriNex.Unity.Game.Components
{
	public class FakeUnit : UnitAtHome
	{
		public override int DescriptionId
		{
			get { return -1; }
		}
	}
}
