/*
 * A count and its int price, both zero by default.
 */
namespace BelriNex.Model.Config
{
	public struct ResourcePrice
	{
		public int Count;
		public int Price;
	}
}
