/*
 * Offer view for a real-money pack of a special building plus gems; it does not use the shop
 * base's price or timer. Set fills the names and counts, and shows an old price when the good's
 * extra is Builder and the comparison good exists. It then queues the building and gem sprites,
 * and the stripe only when the old price is shown. UnloadSprites releases the stripe only if it
 * received a sprite.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.ImageLoader;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class SpecialOfferBuilderScript : SpecialOfferTypeBase
	{
		public SpecialOfferItem Building;
		public SpecialOfferItem Gems;
		public GameObject OldPriceBlock;
		public TextMeshProUGUI OldPrice;
		public Image Stripe;

		public override void Set(SpecialOffer offer, SyncImageLoader loader)
		{
			var good = PaymentUtils.Good(offer);

			var specialBuilding = good.Extra.ExtraBuilding();
			Building.Name.text = GetBuildingName(specialBuilding);
			Building.Count.text = "x1";
			
			var gemsPackId = SpecialOfferUtils.GetGemsPackIdByAmount(good.Amount);
			Gems.Name.text = SpecialOfferUtils.GetGemsPackName(gemsPackId);
			Gems.Count.text = ResourceCollectingUtils.ToGemsStringWithSpace(good.Amount);

			// Stays false when the comparison good is missing, so the stripe is not queued.
			var showOldPriceBlock = false;
			OldPriceBlock.SetActive(good.Extra == RealGoodExtra.Builder); // shows only for BuilderOffer
			if (OldPriceBlock.activeSelf) {
				// Picks the same comparison good as ShopSpecialOfferBuilderGems: "gems2" for
				// builder-one-plus offers, otherwise "builder1old".
				var goodId = SpecialOfferUtils.IsBuilder1PlusOffer(offer) ? "gems2" : "builder1old";
				var goodOption = Share.ConfigCity.Shop.FindGood(goodId);
				if (goodOption == null) {
					OldPriceBlock.SetActive(false);
				}
				else {
					showOldPriceBlock = true;
					OldPrice.text = ShopScene.GetPriceWithCurrency(goodOption.Value);
				}
			}
			
			Share.ImageManager.AddBuildingSpriteToLoad(loader, Building.ItemImage, GetBuildingSpriteName(specialBuilding));
			Share.ImageManager.AddGemsSpriteToLoad(loader, Gems.ItemImage, gemsPackId);
			if (showOldPriceBlock) {
				Share.ImageManager.AddSpecialOfferStripe(loader, Stripe);
			}
		}

		public override void UnloadSprites()
		{
			Share.ImageManager.UnloadSpritesFromImages(new[] {Building.ItemImage, Gems.ItemImage});
			if (Stripe.sprite != null)
			{
				Share.ImageManager.UnloadSpriteFromImage(Stripe);
			}
		}
	}
}
