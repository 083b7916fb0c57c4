/*
 * Fills the resource panel for Gold or Steam offers. The amount is half the city's storage
 * capacity for that resource, shown next to the full, undiscounted price. A pack image matching
 * that amount is queued on the shared loader. Any other offer type leaves the texts as they were
 * and only queues the stripe.
 */
using BelriNex.Unity.Game.Common;
using TMPro;
using Localization = Unity.Localization.LangUtils;
using TimeLocalization = Unity.Localization.TimeUtils;
using BelriNexShare = BelriNex.Unity.Game.Share;
using UnityEngine.UI;
using BelriNex.Model.Config;
using Unity.ImageLoader;
using BelriNex.Model.Types;

namespace BelriNex.Unity.Game.Ui.Home.Offer
{
    public class SpecialOfferResourcesScript : SpecialOfferTypeBase
    {
        public Image Image;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Count;
        public TextMeshProUGUI OldPrice;
        public Image Stripe;
        
        public override void Set(SpecialOffer offerValue, SyncImageLoader loader)
        {
            int amount, priceBIground, priceSilver;

            if (offerValue.Type == OfferType.Gold)
            {
                Count.gameObject.SetActive(true);
                
                // For example, a gold capacity of 10000 gives 5000, and the title is formatted
                // with 50 for that half.
                amount = PaymentUtils.OfferResourceAmount(ResourceId.Gold);
                Count.text = amount.ToGoldStringWithSpace();
                Name.text = Localization.Lang("Shop.FillStorage.Title", 50);
                
                // The first out value is the price before discount, which is what OldPrice shows.
                // The discounted second value is not used here.
                PaymentUtils.OfferResourcePrices(ResourceId.Gold, out priceBIground, out priceSilver);
                OldPrice.text = TimeLocalization.ToStringWithSpaces(priceBIground);

                // The pack image is picked by amount, so it follows the size of the storage.
                BelriNexShare.ImageManager.AddShopResourceSpriteToLoad(loader, Image, amount.GetGoldPackIdByAmount());
            }
            else if (offerValue.Type == OfferType.Steam)
            {
                Count.gameObject.SetActive(true);
                
                amount = PaymentUtils.OfferResourceAmount(ResourceId.Steam);
                Count.text = amount.ToSteamStringWithSpace();
                Name.text = Localization.Lang("Shop.FillStorage.Title", 50);
                
                PaymentUtils.OfferResourcePrices(ResourceId.Steam, out priceBIground, out priceSilver);
                OldPrice.text = TimeLocalization.ToStringWithSpaces(priceBIground);

                BelriNexShare.ImageManager.AddShopResourceSpriteToLoad(loader, Image, amount.GetSteamPackIdByAmount());
            }
            
            BelriNexShare.ImageManager.AddSpecialOfferStripe(loader, Stripe);
        }

        public override void UnloadSprites()
        {
            BelriNexShare.ImageManager.UnloadSpriteFromImage(Image);
        }
    }
}
