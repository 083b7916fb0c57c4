/*
 * Shop offer view for a gold or steam offer. It shows the offered resource amount and a title, and
 * queues a picture whose pack id is derived from that amount. Other offer types leave these fields
 * unchanged.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.ImageLoader;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class ShopSpecialOfferResources : ShopSpecialOfferBase
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Count;
		public Image Image;

		public override void Set(SpecialOffer offerValue, SyncImageLoader loader)
		{
			base.Set(offerValue, loader);

			int resourceAmount;
			if (offerValue.Type == OfferType.Gold) {
				resourceAmount = PaymentUtils.OfferResourceAmount(ResourceId.Gold);
				Count.text = ResourceCollectingUtils.ToGoldStringWithSpace(resourceAmount);
				Name.text = LangUtils.Lang("Shop.FillStorage.Title", 50);

				Share.ImageManager.AddShopResourceSpriteToLoad(loader, Image, SpecialOfferUtils.GetGoldPackIdByAmount(resourceAmount));
			}
			else if (offerValue.Type == OfferType.Steam) {
				// Only the steam branch re-enables Count; the gold branch leaves its active state
				// as it was.
				Count.gameObject.SetActive(true);
				resourceAmount = PaymentUtils.OfferResourceAmount(ResourceId.Steam);
				Count.text = ResourceCollectingUtils.ToSteamStringWithSpace(resourceAmount);
				Name.text = LangUtils.Lang("Shop.FillStorage.Title", 50);

				Share.ImageManager.AddShopResourceSpriteToLoad(loader, Image, SpecialOfferUtils.GetSteamPackIdByAmount(resourceAmount));
			}
		}
	}
}
