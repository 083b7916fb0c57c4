/*
 * Fills the unit or spell upgrade panel from the offer's weapon type and id. It shows the current
 * upgrade level and the next one, the full research price as the old price, and a sprite for each
 * level. Only the stripe goes through the shared loader; the level sprites are assigned directly
 * from prefab links.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using static global::BelriNex.Model.User.Buildings;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization = Unity.Localization.LangUtils;
using TimeLocalization = Unity.Localization.TimeUtils;
using BelriNexShare = BelriNex.Unity.Game.Share;
using BelriNex.Model.User;
using Unity.ImageLoader;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class SpecialOfferUnitUpgradeScript : SpecialOfferTypeBase
	{
		public Image FromImage;
		public Image ToImage;
		public TextMeshProUGUI FromLevel;
		public TextMeshProUGUI ToLevel;
		public TextMeshProUGUI UnitNme;
		public TextMeshProUGUI UpgradeText;
		public TextMeshProUGUI OldPrice;
		
		public Image Stripe;
		
		public override void Set(SpecialOffer offerValue, SyncImageLoader loader)
		{
			var type = offerValue.WeaponType;
			var weaponId = offerValue.WeaponId;
			IWeaponDescription description = Share.ConfigCity.GetWeaponDescription(type, weaponId);

			var fromLevel = CityUtils.GetCurrentUpgradeLevel(Share.City, description);
			// The panel shows a single-level step, e.g. level 3 upgrading to 4.
			var toLevel = fromLevel + 1;

			UnitNme.text = description.DisplayName();
			UpgradeText.text = Localization.Lang("SpecialOffer.UnitUpgradeLevel", toLevel);
			FromLevel.text = fromLevel.ToString();
			ToLevel.text = toLevel.ToString();

			int priceSilver, priceBIground;
			// The first out value is the undiscounted research price, shown as OldPrice.
			PaymentUtils.OfferUnitPrices(offerValue, out priceBIground, out priceSilver);
			OldPrice.text = TimeLocalization.ToStringWithSpaces(priceBIground);

			FromImage.sprite = BelriNexShare.PrefabLinks.UnitLinks.GetWeaponSprite(type, weaponId, fromLevel);
			ToImage.sprite = BelriNexShare.PrefabLinks.UnitLinks.GetWeaponSprite(type, weaponId, toLevel);

			BelriNexShare.ImageManager.AddSpecialOfferStripe(loader, Stripe);
		}

		public override void UnloadSprites()
		{
			BelriNexShare.ImageManager.UnloadSpriteFromImage(Stripe);
		}
	}
}
