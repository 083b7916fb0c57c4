/*
 * Shows one special offer in a window. SetAndShow starts the countdown, stores the offer and fills
 * either the real-money price or the in-game cost button. It then turns on the panel that matches
 * the offer type and hands that panel a shared image loader. The owning scene must call Init first
 * to wire the close, buy and timer-zero callbacks. The scene is pushed when the loader commits,
 * and IsLoading is true until then. Buy clicks and reactivation re-read the active offer and close
 * the window when it no longer equals LastOffer.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNexShare = BelriNex.Unity.Game.Share;
using BelriNex.Model.Config;
using Unity.Localization;
using Unity.ImageLoader;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
	public class SpecialOfferLayer : UiLayerWithFrame
	{
		public TextMeshProUGUI Price;
		public GameObject PriceButton;
		public CostButton CostButton;

		public CountDownTimerScript Timer;
		public TextMeshProUGUI ProfitText;
		
		public GameObject OfferBuilder;
		public GameObject OfferGems;
		public GameObject OfferHq;
		public GameObject OfferUnitUpgrade;
		public GameObject OfferResources;
		public GameObject OfferSpeedUp;
		
		public Image ProfitBg;
		public Image BlueBacklight;
		public Image[] TimerBackgrounds;
		public Image[] GemsBunch;
		
		private Action _onBuy;
		private Action _onZero;
		private Action _onClose;

		/// <summary>
		/// Panel component chosen by FindAndEnableCurrent. It receives the offer data and later
		/// unloads its own sprites.
		/// </summary>
		private SpecialOfferTypeBase _current;

		/// <summary>
		/// The offer currently on screen. Buy and check calls compare it with the live offer, and
		/// Close clears it.
		/// </summary>
		public SpecialOffer? LastOffer { get; private set; }
		public bool IsLoading { get; private set; }

		public void SetAndShow(DateTime to, SpecialOffer offerValue)
		{
			Timer.Set(to);
			Timer.OnZero = OnZero;

			LastOffer = offerValue;
			
			HidePrice();
			FillPrice(offerValue);
			
			// Every panel is switched off before one is enabled, so a panel left from an earlier
			// offer type does not stay visible.
			HideAllOffers();
			
			FindAndEnableCurrent(offerValue);
			LoadSpritesAndActivate(offerValue);
		}

		private void HidePrice()
		{
			PriceButton.SetActive(false);
			CostButton.gameObject.SetActive(false);
		}

		private void FillPrice(SpecialOffer offerValue)
		{
			if (offerValue.Type == OfferType.RealGood)
			{
				PriceButton.SetActive(true);
				Price.text = ShopScene.GetPriceWithCurrency(offerValue.Good(), 1);
				
				ProfitText.text = SpecialOfferUtils.GetProfitTextForGood(offerValue);
			}
			else
			{
				CostButton.gameObject.SetActive(true);
				int normalCost = 0;
				int gemsCost = 0;
				
				SpecialOfferUtils.OfferGemsCost(offerValue, out normalCost,out gemsCost);
				CostButton.Set(gemsCost, OnBuyClick);

				// Profit is the normal cost over the gem cost as a whole percent, e.g. 300 and 100
				// give 300. A zero gem cost shows the sale text instead and avoids dividing by
				// zero.
				ProfitText.text = gemsCost > 0 ? LangUtils.Lang("SpecialOffer.Profit", (int)((float) normalCost/gemsCost*100f)) : LangUtils.Lang("SpecialOffer.Sale");
			}
		}

		private void FindAndEnableCurrent(SpecialOffer offerValue)
		{
			GameObject current = null;
			
			switch (offerValue.Type)
			{
				case OfferType.RealGood:
					// A RealGood offer that matches none of the three checks leaves current null,
					// so no panel is enabled.
					if (SpecialOfferUtils.IsHqOffer(offerValue))
					{
						current = OfferHq;
					}
					else if (SpecialOfferUtils.IsGemsOffer(offerValue))
					{
						current = OfferGems;
					}
					else if (SpecialOfferUtils.IsBuilderOffer(offerValue))
					{
						current = OfferBuilder;
					}
					break;
				case OfferType.Gold:
				case OfferType.Steam:
					current = OfferResources;
					break;
				case OfferType.UnitUpgrade:
				case OfferType.SpellUpgrade:
					current = OfferUnitUpgrade;
					break;
				default:
					Debug.LogErrorFormat("Unknown special offer type {0}", offerValue.Type);
					break;
			}
			
			if (current != null)
			{
				current.SetActive(true);
				_current = current.GetComponent<SpecialOfferTypeBase>();
			}
		}

		private void HideAllOffers()
		{
			foreach (var offer in Offers())
			{
				offer.SetActive(false);		
			}
		}

		private IEnumerable<GameObject> Offers()
		{
			yield return OfferBuilder;
			yield return OfferGems;
			yield return OfferHq;
			yield return OfferUnitUpgrade;
			yield return OfferResources;
			yield return OfferSpeedUp;
		}

		public void Init(Action onClose, Action onBuy, Action onZero)
		{
			_onClose = onClose;
			_onBuy = onBuy;
			_onZero = onZero;

			Header.SetClose(Close);
		}

		protected override void PlaySound(bool active)
		{
			base.PlaySound(active);
			if (active)
			{
				AudioSoundExt.Play(AudioSounds.SpecialOfferOpenWindow);
			}
			else
			{
				AudioSoundExt.PlaySingle(AudioSounds.CloseButtonClick);
			}
		}

		private void LoadSpritesAndActivate(SpecialOffer offerValue)
		{
			if (_current != null)
			{
				// Rendering stays frozen until the loader commits, and the Unfreeze in the
				// callback pairs with this call.
				BelriNexShare.UiEngine.Freezer.Freeze(RenderFreezeType.SpecialOffer);
			
				var loader = BelriNexShare.ImageManager.LoadSpecialOfferImages(TimerBackgrounds, GemsBunch, ProfitBg, BlueBacklight);
			
				// The panel queues its own sprites on the same loader, so one commit waits for
				// both the layer's images and the panel's.
				_current.Set(offerValue, loader);
				IsLoading = true;
			
				loader.Commit(() =>
				{
					BelriNexShare.UiEngine.Freezer.Unfreeze(RenderFreezeType.SpecialOffer);
					ShareUtils.Push(Scene);

					IsLoading = false;	
				});	
			}
		}

		public void UnloadSprites()
		{
			// Called when the scene leaves the stack. It releases the layer's images and the
			// panel's, then drops the panel so the next SetAndShow picks one again.
			IsLoading = false;
			BelriNexShare.ImageManager.UnloadSpritesFromImages(GemsBunch);
			BelriNexShare.ImageManager.UnloadSpritesFromImages(TimerBackgrounds);
			BelriNexShare.ImageManager.UnloadSpriteFromImage(BlueBacklight);
			BelriNexShare.ImageManager.UnloadSpriteFromImage(ProfitBg);

			if (_current != null)
			{
				_current.UnloadSprites();
			}
			_current = null;
		}
		
		public void Close()
		{
			LastOffer = null;

			if (_onClose != null) _onClose();
		}
		
		public void OnZero()
		{
			if (_onZero != null) _onZero();
		}

		public void OnBuyClick()
		{
			// PaymentUtils.Offer may finish an expired offer or start a new one. A result that
			// differs from LastOffer means the shown offer is stale, so the window closes instead
			// of buying. A null LastOffer never matches.
			if (Disabling || _onBuy == null) return;
			var offer = PaymentUtils.Offer();

			if (!offer.HasValue || !offer.Value.Equals(LastOffer))
			{
				BelriNexShare.PrimaryScenes.HomeScene.HideSpecialOffer();
				Close();
			}
			else
			{
				_onBuy();
			}
		}

		public void CheckOffer()
		{
			var offer = PaymentUtils.Offer();
			
			if (!offer.HasValue || !offer.Value.Equals(LastOffer))
			{
				Close();
			}
		} 
	}
}
