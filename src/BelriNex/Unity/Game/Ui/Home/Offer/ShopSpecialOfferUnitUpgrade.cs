/*
 * Shop offer view for raising a unit or spell by one upgrade level. It looks up the weapon
 * description in config, reads the player's current upgrade level from the city, and shows the
 * current and next levels, each with its own sprite. The sprites are assigned directly from prefab
 * links rather than through the loader, and nothing is added to UnloadSprites.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.ImageLoader;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class ShopSpecialOfferUnitUpgrade : ShopSpecialOfferBase
	{
		public Image FromImage;
		public Image ToImage;
		public TextMeshProUGUI FromLevel;
		public TextMeshProUGUI ToLevel;
		public TextMeshProUGUI UnitName;
		public TextMeshProUGUI UpgradeText;

		public override void Set(SpecialOffer offerValue, SyncImageLoader loader)
		{
			base.Set(offerValue, loader);

			var weaponType = offerValue.WeaponType;
			var weaponId = offerValue.WeaponId;
			IWeaponDescription weaponDescription;
			var config = Share.ConfigCity;
			weaponDescription = config.GetWeaponDescription(weaponType, weaponId);
			var currentLevel = CityUtils.GetCurrentUpgradeLevel(Share.City, weaponDescription);
			// For example, current level 3 shows "3" to "4", with the sprites for levels 3 and 4.
			var nextLevel = currentLevel + 1;

			UnitName.text = weaponDescription.DisplayName();
			UpgradeText.text = LangUtils.Lang<int>("SpecialOffer.UnitUpgradeLevel", nextLevel);
			FromLevel.text = currentLevel.ToString();
			ToLevel.text = nextLevel.ToString();

			FromImage.sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(weaponType, weaponId, currentLevel);
			ToImage.sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(weaponType, weaponId, nextLevel);
		}
	}
}
