/*
 * Shop offer view for real-money packs that contain either a builder or a gem bundle. After the
 * base fills the price and timer, Set names the item, shows its amount and loads its picture. It
 * then lets FillOldPrice decide whether to show an old price, and queues the stripe sprite on the
 * loader only when that block is visible. LoadStripe is emptied, so the base never loads the
 * stripe itself.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.ImageLoader;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class ShopSpecialOfferBuilderGems : ShopSpecialOfferBase
	{
		public TextMeshProUGUI ItemName;
		public ResourceAmount Resource;
		public Image ItemImage;
		public GameObject OldPriceBlock;

		public override void Set(SpecialOffer offer, SyncImageLoader loader)
		{
			base.Set(offer, loader);

			// The block starts hidden; FillOldPrice below decides whether it turns back on.
			OldPriceBlock.SetActive(false);

			if (offer.Type == OfferType.RealGood) {
				var good = PaymentUtils.Good(offer);
			
				if (SpecialOfferUtils.IsBuilderOffer(offer)) {
					ItemName.text = Share.ConfigCity.Building[SpecialBuilding.Builder].DisplayName();
					Resource.SetAmount(good.Amount);
					Share.ImageManager.LoadSpecialOfferBuilderAndGemsSprite(ItemImage);
				}
				else if (SpecialOfferUtils.IsGemsOffer(offer)) {
					int gemsPackId, gemsAmount, gemsExtraAmount;
					if (SpecialOfferUtils.ParseGemsOffer(good, out gemsPackId, out gemsAmount, out gemsExtraAmount)) {
						ItemName.text = SpecialOfferUtils.GetGemsPackName(gemsPackId);
						// Only the bonus gem amount from the parsed pack is shown here.
						Resource.SetAmount(gemsExtraAmount);
						Share.ImageManager.LoadGemsSprite(gemsPackId, ItemImage);
					}
				}
			}

			FillOldPrice(offer);
			if (OldPriceBlock.activeSelf) {
				Share.ImageManager.AddSpecialOfferStripe(loader, StripeImage);
			}
		}

		protected override void FillOldPrice(SpecialOffer offer)
		{
			// The old price block is visible only for real-money goods whose extra is Builder.
			OldPriceBlock.SetActive(offer.Type == OfferType.RealGood 
				                    && PaymentUtils.Good(offer).Extra == RealGoodExtra.Builder);
			if (OldPriceBlock.activeSelf) {
				// The comparison price comes from a fixed shop good. If that good is missing, a
				// warning is logged and the block is hidden, so no stale price text shows.
				var goodId = SpecialOfferUtils.IsBuilder1PlusOffer(offer) ? "gems2" : "builder1old";
				var goodOption = Share.ConfigCity.Shop.FindGood(goodId);
				if (goodOption == null) {
					Debug.LogWarningFormat("No good in shop with id={0}", goodId);
					OldPriceBlock.SetActive(false);
				}
				else {
					OldPrice.text = ShopScene.GetPriceWithCurrency(goodOption.Value);
				}
			}
		}

		protected override void LoadStripe()
		{
		}

		public override void UnloadSprites()
		{
			base.UnloadSprites();
			
			Share.ImageManager.UnloadSpriteFromImage(ItemImage);
		}

	}
}
