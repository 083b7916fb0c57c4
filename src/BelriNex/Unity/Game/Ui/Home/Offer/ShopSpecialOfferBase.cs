/*
 * Base view for a special offer shown in the shop. Set starts a countdown that hides the offer in
 * the shop scene when it ends, fills the price and profit texts, and loads the optional decorative
 * sprites; UnloadSprites releases those same images. Real-money offers show a currency price.
 * Gold, steam and unit or spell upgrade offers show a gem price, with the other gem price as the
 * old price. Update re-checks the gem price at most about once a second of real time. Subclasses
 * extend Set and UnloadSprites and may override LoadStripe and FillOldPrice.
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
	public class ShopSpecialOfferBase : SpecialOfferTypeBase
	{
		public TextMeshProUGUI Price;
		public ResourceAmount PriceGems;
		public CountDownTimerScript Timer;
		public Image[] RibbonImages;
		public Image ProfitImage;
		public TextMeshProUGUI ProfitText;
		public TextMeshProUGUI OldPrice;
		public Image StripeImage;

		/// <summary>
		/// True when the shown price is in gems; Update and DoCheckEnough act only in that case.
		/// </summary>
		private bool _gemsOffer;
		private float _nextTimeCheckEnough;

		public override void Set(SpecialOffer offerValue, SyncImageLoader loader)
		{
			Timer.Set(PaymentUtils.OfferEndTime()).SetAction(OnTimerComplete);
			FillPrice(offerValue);

			if (ProfitImage != null) {
				Share.ImageManager.LoadSpecialOfferProfitBgSprite(ProfitImage);
			}

			if (RibbonImages != null) {
				Share.ImageManager.LoadRibbonSprites(RibbonImages);
			}

			LoadStripe();
		}

		protected virtual void LoadStripe()
		{
			if (StripeImage != null) {
				Share.ImageManager.LoadSpecialOfferStripeSprite(StripeImage);
			}
		}

		private void OnTimerComplete()
		{
			Share.PrimaryScenes.ShopScene.HideOffer();
		}
		
		public override void UnloadSprites()
		{
			if (ProfitImage != null) {
				Share.ImageManager.UnloadSpriteFromImage(ProfitImage);
			}
			
			if (RibbonImages != null) {
				Share.ImageManager.UnloadSpritesFromImages(RibbonImages);
			}

			// The stripe is unloaded only when it holds a sprite, because subclasses may skip
			// loading it.
			if (StripeImage != null && StripeImage.sprite != null) {
				Share.ImageManager.UnloadSpritesFromImages(new [] {StripeImage});
			}
		}
		
		/// <summary>
		/// Re-reads the current offer from PaymentUtils rather than using the one passed to Set;
		/// gem-priced offers are left untouched.
		/// </summary>
		public virtual void UpdatePrice()
		{
			var offer = PaymentUtils.Offer();
			if (offer.HasValue) {
				if (offer.Value.Type == OfferType.RealGood) {
					if (Price != null) {
						Price.text = ShopScene.GetPriceWithCurrency(PaymentUtils.Good(offer.Value));
						FillOldPrice(offer.Value);
					}
				}
			}
		}
		
		/// <summary>
		/// Does nothing by default; subclasses that show an old price override it.
		/// </summary>
		protected virtual void FillOldPrice(SpecialOffer offer)
		{
		}

		private void FillPrice(SpecialOffer offerValue)
		{
			// Both price widgets are hidden first, and only the one matching the offer type is
			// re-enabled below.
			if (Price != null) {
				Price.gameObject.SetActive(false);
			}

			if (PriceGems != null) {
				PriceGems.gameObject.SetActive(false);
			}

			if (offerValue.Type == OfferType.RealGood) {
				_gemsOffer = false;

				if (Price != null) {
					Price.gameObject.SetActive(true);
					Price.text = ShopScene.GetPriceWithCurrency(PaymentUtils.Good(offerValue));
				}

				if (ProfitText != null) {
					ProfitText.text = SpecialOfferUtils.GetProfitTextForGood(offerValue);
				}
			}
			else {
				_gemsOffer = true;

				// Offer types other than gold, steam, unit upgrade or spell upgrade leave both gem
				// prices at 0.
				int currentPriceInGems = 0;
				int actualPriceInGems = 0;
				if (offerValue.Type == OfferType.Gold) {
					PaymentUtils.OfferResourcePrices(ResourceId.Gold, out currentPriceInGems, out actualPriceInGems);
				}
				else if (offerValue.Type == OfferType.Steam) {
					PaymentUtils.OfferResourcePrices(ResourceId.Steam, out currentPriceInGems, out actualPriceInGems);
				}
				else if (offerValue.Type == OfferType.UnitUpgrade || offerValue.Type == OfferType.SpellUpgrade) {
					PaymentUtils.OfferUnitPrices(offerValue, out currentPriceInGems, out actualPriceInGems);
				}

				if (PriceGems != null) {
					PriceGems.gameObject.SetActive(true);
					PriceGems.SetAmount(actualPriceInGems);
				}
				if (OldPrice != null) {
					OldPrice.text =  currentPriceInGems.ToStringWithSpaces();
				}

				if (ProfitText != null) {
					// The profit percent is currentPriceInGems divided by actualPriceInGems, times
					// 100, truncated; for example, 300 and 200 give 150.
					ProfitText.text = LangUtils.Lang("SpecialOffer.Profit", (int)((float)currentPriceInGems / actualPriceInGems * 100));
				}
			}
		}

		public void Update()
		{
			if (_gemsOffer && PriceGems.gameObject.activeSelf) {
				// Uses unscaled real time, so the throttle keeps running even when the game's time
				// scale is zero.
				if (Time.realtimeSinceStartup > _nextTimeCheckEnough) {
					PriceGems.DoCheckEnough();
					_nextTimeCheckEnough = Time.realtimeSinceStartup + 1;
				}
			}
		}

		public bool DoCheckEnough()
		{
			// Counts as enough when the offer is not priced in gems or the gem price is hidden;
			// otherwise the gem widget decides.
			return !_gemsOffer || !PriceGems.gameObject.activeSelf || PriceGems.DoCheckEnough();
		}
	}
}
