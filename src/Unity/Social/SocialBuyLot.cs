/*
 * Plain record of a purchasable item; BuyLot sends only its Name.
 */
namespace Unity.Social
{
	public class SocialBuyLot
	{
		public int Id;
		public string Name;
		public string Url;
		public string Description;
		public float Cost;
	}
}
