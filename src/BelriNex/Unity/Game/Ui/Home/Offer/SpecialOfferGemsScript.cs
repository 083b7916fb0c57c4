/*
 * Offer view for a gem pack. Set parses the good into a pack id, a base amount and a bonus amount,
 * shows the name, the base gems and a plus-prefixed bonus, and queues the pack's picture on the
 * loader. If parsing fails, the texts are left unchanged.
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
	public class SpecialOfferGemsScript : SpecialOfferTypeBase
	{
		public Image GemsImage;
		public TextMeshProUGUI GemsName;
		public TextMeshProUGUI GemsValue;
		public TextMeshProUGUI BonusValue;

		public override void Set(SpecialOffer offer, SyncImageLoader loader)
		{
			var good = PaymentUtils.Good(offer);

			int gemsPackId, gemsAmount, gemsExtraAmount;
			if (SpecialOfferUtils.ParseGemsOffer(good, out gemsPackId, out gemsAmount, out gemsExtraAmount)) {
				GemsName.text = SpecialOfferUtils.GetGemsPackName(gemsPackId);
				GemsValue.text = ResourceCollectingUtils.ToGemsStringWithSpace(gemsAmount);
				// The bonus line is the plus marker from ConfigGraphics, two spaces, then the
				// bonus amount.
				BonusValue.text = string.Format("{0}  {1}", ConfigGraphics.TextPlusSize10,
					ResourceCollectingUtils.ToGemsStringWithSpace(gemsExtraAmount));
			}

			Share.ImageManager.AddGemsSpriteToLoad(loader, GemsImage, gemsPackId);
		}

		public override void UnloadSprites()
		{
			Share.ImageManager.UnloadSpriteFromImage(GemsImage);
		}
	}
}
