/*
 * Shop offer view for a bundle of a special building, gems and gold, all read from one real-money
 * good on top of the base price and timer. Set queues three sprites on the shared loader, and
 * UnloadSprites releases them along with the base images.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using Unity.ImageLoader;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class ShopSpecialOfferHq : ShopSpecialOfferBase
	{
		public SpecialOfferItem Building;
		public SpecialOfferItem Gems;
		public SpecialOfferItem Gold;

		public override void Set(SpecialOffer offer, SyncImageLoader loader)
		{
			base.Set(offer, loader);

			var good = PaymentUtils.Good(offer);
			
			// The good's ExtraCount is shown as gold and its Amount as gems; the gem pack id,
			// chosen by that amount, selects the gem picture.
			Gold.Count.text = ResourceCollectingUtils.ToGoldStringWithSpace(good.ExtraCount);

			var gemsPackId = SpecialOfferUtils.GetGemsPackIdByAmount(good.Amount);
			Gems.Count.text = ResourceCollectingUtils.ToGemsStringWithSpace(good.Amount);

			// The good's Extra also selects which special building is named and pictured.
			var specialBuilding = good.Extra.ExtraBuilding();
			Building.Name.text = GetBuildingNameWithLevel(specialBuilding);

			Share.ImageManager.AddBuildingSpriteToLoad(loader, Building.ItemImage, GetBuildingSpriteName(specialBuilding));
			Share.ImageManager.AddGemsSpriteToLoad(loader, Gems.ItemImage, gemsPackId);
			Share.ImageManager.AddGoldSpriteToLoad(loader, Gold.ItemImage);
		}

		public override void UnloadSprites()
		{
			base.UnloadSprites();
			
			Share.ImageManager.UnloadSpritesFromImages(new [] {Building.ItemImage, Gems.ItemImage, Gold.ItemImage});
		}
	}
}
