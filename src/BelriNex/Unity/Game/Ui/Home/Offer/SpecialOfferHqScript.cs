/*
 * Offer view for a special building with its level, plus gems and gold, all from one real-money
 * good. A profit line includes the good's currency price. Unlike ShopSpecialOfferHq, it has no
 * base price or timer logic and fills every item name and count itself. The three sprites are
 * queued on the loader in Set and unloaded one by one.
 */
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.ImageLoader;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class SpecialOfferHqScript : SpecialOfferTypeBase
	{
		public SpecialOfferItem Building;
		public SpecialOfferItem Gems;
		public SpecialOfferItem Gold;
		public TextMeshProUGUI ProfitText;

		public override void Set(SpecialOffer offer, SyncImageLoader loader)
		{
			var good = PaymentUtils.Good(offer);
			
			Gold.Name.text = LangUtils.Lang("Gold");
			// ExtraCount supplies the gold amount and Amount the gems; the gem pack id picks the
			// gem name and picture.
			Gold.Count.text = ResourceCollectingUtils.ToGoldStringWithSpace(good.ExtraCount);

			var gemsPackId = SpecialOfferUtils.GetGemsPackIdByAmount(good.Amount);
			Gems.Name.text = SpecialOfferUtils.GetGemsPackName(gemsPackId);
			Gems.Count.text = ResourceCollectingUtils.ToGemsStringWithSpace(good.Amount);

			var specialBuilding = good.Extra.ExtraBuilding();
			Building.Name.text = GetBuildingNameWithLevel(specialBuilding);
			Building.Count.text = "x1";

			// The profit text is formatted with the good's price in its currency.
			ProfitText.text = LangUtils.Lang("SpecialOffer.ProfitText", ShopScene.GetPriceWithCurrency(good));
			
			Share.ImageManager.AddBuildingSpriteToLoad(loader, Building.ItemImage, GetBuildingSpriteName(specialBuilding));
			Share.ImageManager.AddGemsSpriteToLoad(loader, Gems.ItemImage, gemsPackId);
			Share.ImageManager.AddGoldSpriteToLoad(loader, Gold.ItemImage);
		}

		public override void UnloadSprites()
		{
			Share.ImageManager.UnloadSpriteFromImage(Building.ItemImage);
			Share.ImageManager.UnloadSpriteFromImage(Gems.ItemImage);
			Share.ImageManager.UnloadSpriteFromImage(Gold.ItemImage);
		}
	}
}
