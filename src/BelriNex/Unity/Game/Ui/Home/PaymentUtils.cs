/*
 * Static logic behind special offers and real-money goods. Offer() is the entry point for the
 * active offer: it returns a live offer, finishes an expired one and, after a 20 second gap,
 * chooses and starts a new one. Reading it can therefore change server state. BuyOffer buys
 * in-game offers through CityService after rechecking them. GoodsBuy runs real-money purchases
 * through the editor, the social network, a debug path or Billing, and its callbacks stop the
 * offer and clear the gem wait. Price helpers derive offer amounts and discounts from city
 * capacity and shop config.
 */
using System;
using System.Linq;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using static global::BelriNex.Model.User.Offers;
using BelriNex.Unity.Game.Common;
using Unity.Social;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    static class PaymentUtils
    {
        public static void BuyOffer(SpecialOffer offer)
        {
            // The offer is read again, so a stale or replaced offer is logged and not bought.
            SpecialOffer? current = Offer();
            if (!current.HasValue || !current.Value.Equals(offer))
            {
		        UnityEngine.Debug.LogErrorFormat("buy offer, when it is not active {0}", offer.StringCode);
                return;
            }

            UnityEngine.Debug.LogWarningFormat("buy offer {0}", current.Value.StringCode);

            if (offer.Type == OfferType.RealGood)
            {
                GoodsBuy(offer.GoodId);
            }
            else
            {
                // Gem spending is recorded before the purchase so the difference afterwards can be
                // reported as this offer's cost.
                long spentGemsOfferBefore = Share.User.Statistics[StatisticId.SpentGemsOffer];

                if (offer.Type == OfferType.Gold || offer.Type == OfferType.Steam)
                {
                    var resourceToBuy = offer.Type == OfferType.Gold ? ResourceId.Gold : ResourceId.Steam;

                    // This first call must reply Success before the second call, with an extra
                    // true argument, is made. Any other reply throws.
                    ChangeCityReply replyCheck = Share.CityService.BuyResource(OfferResourceAmount(resourceToBuy), resourceToBuy, true);
                    
                    if (replyCheck == ChangeCityReply.Success)
                    {
                        Share.CityService.BuyResource(OfferResourceAmount(resourceToBuy), resourceToBuy, true, true);
                    }
                    else
                    {
                        throw new NullReferenceException(string.Format("can't buy {0} offer {1}", resourceToBuy, replyCheck));
                    }
                }
                else if (offer.Type == OfferType.UnitUpgrade || offer.Type == OfferType.SpellUpgrade)
                {
                    // Same two-step pattern: the call with false must succeed before the plain
                    // call is made.
                    ChangeCityReply reply = Share.CityService.UpgradeWeaponOffer(offer.WeaponType, offer.WeaponId, false);
                    if (reply == ChangeCityReply.Success)
                    {
                        Share.CityService.UpgradeWeaponOffer(offer.WeaponType, offer.WeaponId);
                        var description = Share.ConfigCity.GetWeaponDescription(offer.WeaponType, offer.WeaponId);
                        MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("Push.Weapon", description.DisplayName(), description.LearnedLevel()));
                    }
                    else
                    {
                        throw new NullReferenceException(string.Format("can't upgrade {0} {1} offer {2}", offer.WeaponType, offer.WeaponId, reply));
                    }
                }
                
                // Only in-game offers reach this point. Real-money goods finish their offer
                // through the purchase callbacks instead.
                StatisticUtils.OfferBuy(offer, (int)(Share.User.Statistics[StatisticId.SpentGemsOffer] - spentGemsOfferBefore));
                FinishOffer(true);
                HideOfferIfNotAvailable();
            }
        }
        
        private static float _lastBuyTime = 0;
        public static void GoodsBuy(string id)
        {
            RealGood? item = Share.ConfigCity.Shop.FindGood(id);
            if (!item.HasValue)
            {
                Debug.LogError("Wrong GoodsBuy id=" + id);
                return;
            }

            // realtimeSinceStartup keeps counting while the game is paused or time is scaled, so
            // the 0.5 second gap is measured in real time. Rejected calls do not move
            // _lastBuyTime.
            float time = Time.realtimeSinceStartup;
            if (time - _lastBuyTime < 0.5f)
            {
                return; // логично что после первого оплаты не должно быть второй
            }
            _lastBuyTime = time;
            
            var offer = item.Value.Offer;
            // The gem amount is used only in the log line and in the debug BuyGems path.
            int gems = Share.User.Payments.CalcAmount(item.Value);
            Debug.LogFormat("GoodsBuy({0}:{1})", id, gems);

            // In the editor, payment goes through the client's debug call and the wait is cleared
            // at once. An offer good also hides the offer windows.
            if (Application.isEditor)
            {
                if (offer)
                {
                    Share.Client.Debug.Payment(id);
                    HideOffer();
                }
                else
                {
                    Share.Client.Debug.Payment(id);
                }
                WaitGems(false, false);
            }
            else
            {
                // Freezes the UI for the purchase. The error and done callbacks below clear the
                // freeze.
                WaitGems(true);
                
                if (Share.Socnet != null)
                {
                    // Fullscreen is turned off before the social network purchase starts.
                    if (FullscreenManager.Fullscreen)
                    {
                        FullscreenManager.Fullscreen = false;
                    }
                    Share.Socnet.BuyLot(item.Value.RealGoodToSocial(),
                        () => OnGemsBuyDone(item),
                        OnGemsBuyError);
                }
                else
                {
                    if (UnityEngine.Debug.isDebugBuild && Share.IsDebug && !GamePlatform.Samsung && !GamePlatform.Amazon)
                    {
                        if (offer)
                        {
                            Share.Client.Debug.Payment(id);
                        }
                        else
                        {
                            Share.CityService.BuyGems(gems);
                        }
                        OnGemsBuyDone(item);
                    }
                    else
                    {
                        if (Billing.Ready)
                        {
                            // Success keeps the wait with its text shown, and Done clears it. Both
                            // stop the offer for this good.
                            Billing.BuyLot(item, () => OnGemsBuySuccess(item), OnGemsBuyError, () => OnGemsBuyDone(item));
                        }
                        else 
                        {
                            OnGemsBuyError();
                        }
                    }
                }
            }
        }

        public static void WaitGems(bool wait, bool showText = false)
        {
            // For this one social network type, the wait freeze is never turned on.
            if (wait && Share.Socnet != null && Share.Socnet.Type == SocnetPlatform.Odnoklassniki)
            {
                wait = false;//ok не поддерживает вызов
            }
            Share.UiEngine.Freezer.WaitGemsBuy(wait, showText);
        }

        private static void OnGemsBuyError()
        {
            UnityEngine.Debug.LogWarning("OnGemsBuy.Error");
            HideOfferIfNotAvailable();
            WaitGems(false);
        }

        private static void OnGemsBuySuccess(RealGood? item)
        {
            UnityEngine.Debug.Log("OnGemsBuy.Success");
            StopOffer(item, true);
            HideOfferIfNotAvailable();
            WaitGems(true, true);
        }

        private static void OnGemsBuyDone(RealGood? item)
        {
            UnityEngine.Debug.Log("OnGemsBuy.Done");
            StopOffer(item, true);
            HideOfferIfNotAvailable();
            WaitGems(false);
        }

        private static void HideOfferIfNotAvailable()
        {
            if (!OfferAvailable())
            {
                HideOffer();
            }
        }

        private static void HideOffer()
        {
            if (Share.PrimaryScenes.ShopScene.OnStack)
            {
                Share.PrimaryScenes.ShopScene.HideOffer(); //could be no offer panel
            }
            Share.PrimaryScenes.HomeScene.HideSpecialOffer();
        }

        public static SpecialOffer? Offer()
        {
            // Without a ready session, no offer is reported or started.
            if (!Share.Client.SessionActiveAndReady)
            {
                return null;
            }
            CheckTransferOffersToServer();

            if (OfferAvailable())
            {
                var patchOffer = PatchOffer(Share.User.Offers.CurrentOffer);
                string id = patchOffer.StringCode;
                // The start is recorded once per offer id, so repeated reads of the same offer do
                // not repeat the statistic.
                if (UserLocalData.LastOfferId() != id)
                {
                    UserLocalData.SetLastOffer(id);
                    StatisticUtils.OfferStart(patchOffer);
                }
                return patchOffer;
            }
            
            // An expired offer is finished as not bought before a new one may be chosen.
            if (!Share.User.Offers.CurrentOffer.IsNone && OfferEndTime() <= Share.User.Now)
            {
                FinishOffer(false);
            }
            //только если предыдущий offer закончился или его нет, 20 секунд таймаут
            if (Share.User.Now - Share.User.Offers.OfferEnd > TimeSpan.FromSeconds(20))
            {
                var chosen = Share.User.Offers.ClientOfferChoose(Share.User, SplitUtils.BuilderOfferLater());
                if (chosen != null)
                {
                    UnityEngine.Debug.LogWarningFormat("new offer {0}", chosen.Value.StringCode);
                    // A boolean fastoffers client setting sets the Offers debug flag; any other
                    // value clears it.
                    object splitData = Share.Client.ClientSettings("fastoffers");
                    Share.User.Offers.Debug = splitData is bool && (bool) splitData;
                    Share.Client.City.OfferStart(chosen.Value);
                    var patchOffer = PatchOffer(chosen.Value);
                    UserLocalData.SetLastOffer(patchOffer.StringCode);
                    StatisticUtils.OfferStart(patchOffer);
                    return patchOffer;
                }
            }

            return null;
        }

        /// <summary>
        /// SpecialOffer is a value type, so the GoodId change applies only to the returned copy.
        /// When CheapOffers is true, a first-builder offer becomes builder1plus and an HQ offer
        /// gets cheap appended to its id. The HQ check runs only if the builder check failed.
        /// </summary>
        private static SpecialOffer PatchOffer(SpecialOffer offer)
        {
            bool patch1 = false, patch2 = false;
            if (offer.Type == OfferType.RealGood)
            {
                if ((patch1 = offer.IsBuilder1Offer()) || (patch2 = offer.IsHqOffer()))
                {
                    var cheapOffer = CheapOffers();
                    if (cheapOffer)
                    {
                        if (patch1)
                        {
                            offer.GoodId = "builder1plus";
                        }
                        else if (patch2)
                        {
                            offer.GoodId += "cheap";
                        }
                    }
                }
            }
            return offer;
        }
        
        /// <summary>
        /// When the server offer is uninitialised, the locally saved last offer id and start time
        /// are passed to the client's OfferTransfer.
        /// </summary>
        private static void CheckTransferOffersToServer()
        {
            if (Share.User.Offers.CurrentOffer.Type == OfferType.Uninited)
            {
                Share.Client.City.OfferTransfer(UserLocalData.LastOfferId(), UserLocalData.OfferLastStart());
            }
        }

        /// <summary>
        /// Rich countries follow the rich builder split. Other countries follow splitB1 when it
        /// exists, and get cheap offers otherwise.
        /// </summary>
        public static bool CheapOffers()
        {
            if (Share.ConfigCity.Misc.RichCountries.Contains(Share.User.Country))
            {
                return SplitUtils.RichBuilderSplit();
            }
            if (SplitUtils.HasSplit("splitB1"))
            {
                return SplitUtils.BuilderSplit();
            }
            else
            {
                return true;
            }
        }

        public static string Builder1Id
        {
            get
            {
                // b1c may hold one country code as a long or a list of them. A match lets the rich
                // builder split choose the id, while a setting present without a match makes
                // builder1plus the default. splitB1 then overrides that default; e.g. no b1c and
                // no splitB1 gives builder1.
                var builderSplit = Share.Client.ClientSettings("b1c");
                var defaultVal = "builder1";
                if (builderSplit != null)
                {
                    bool builderPatch = builderSplit is long && (long) builderSplit == Share.User.Country;
                    var list = builderSplit as System.Collections.Generic.List<object>;
                    if (list != null && list.Contains((long) Share.User.Country))
                    {
                        builderPatch = true;
                    }
                    if (builderPatch)
                    {
                        return SplitUtils.RichBuilderSplit() ? "builder1plus" : "builder1";
                    }
                    defaultVal = "builder1plus";
                }
                if (SplitUtils.HasSplit("splitB1"))
                {
                    return SplitUtils.BuilderSplit() ? "builder1plus" : "builder1";
                }
                return defaultVal;
            }
        }

        /// <summary>
        /// All three conditions must hold. In the editor OfferEndTime returns DateTime.MinValue, so
        /// this is false there.
        /// </summary>
        private static bool OfferAvailable()
        {
            return !QuestsUtils.InTutorial() && Share.Client.SessionActiveAndReady && OfferEndTime() > Share.User.Now;
        }

        public static DateTime OfferEndTime()
        {
            if (Share.IsEditor)
            {
                return DateTime.MinValue;
            }
            CheckTransferOffersToServer();

            return Share.User.Offers.OfferEndTime(Share.User);
        }

        private static void FinishOffer(bool bought)
        {
            Share.Client.City.ResetOffer(bought);
        }

        /// <summary>
        /// Finishes the offer only when the active offer is a real good with the same id; a
        /// different active offer keeps running.
        /// </summary>
        private static void StopOffer(RealGood? item, bool bought)
        {
            if (!item.HasValue)
            {
                return;
            }
            var offer = Offer();
            if (!offer.HasValue)
            {
                Debug.Log("no current offer");
                return;
            }
            if (offer.Value.Type == OfferType.RealGood && offer.Value.GoodId == item.Value.Id)
            {
                FinishOffer(bought);
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("another offer active {0} {1}", offer.Value.StringCode, item.Value.Id);
            }
        }

        public static int OfferResourceAmount(ResourceId resource)
        {
            // Half the storage capacity, truncated, e.g. 10001 gives 5000.
            return Share.City.Buildings.ResourceCapacity(resource) / 2;
        }

        public static void OfferResourcePrices(ResourceId resource, out int oldPrice, out int offerPrice)
        {
            int count = OfferResourceAmount(resource);
            oldPrice = Share.ConfigCity.Shop.ResourcePrice(count, resource);
            // Integer percent discount, truncated, e.g. a price of 200 with a discount of 30 gives
            // 140.
            offerPrice = oldPrice * (100 - Share.ConfigCity.Shop.ResourceDiscount) / 100;
        }

        public static void OfferUnitPrices(SpecialOffer offer, out int oldPrice, out int offerPrice)
        {
            oldPrice = CityUtils.FullResearchPrice(Share.City, offer.WeaponType, offer.WeaponId, Share.ConfigCity);
            // Same discount formula, using the upgrade discount.
            offerPrice = oldPrice * (100 - Share.ConfigCity.Shop.UpgradeDiscount) / 100;
        }

        public static RealGood Good(this SpecialOffer offer)
        {
            // If no good matches the id, .Value throws InvalidOperationException.
            RealGood? realGood = Share.ConfigCity.Shop.FindGood(offer.GoodId);
            return realGood.Value;
        }
    }
}
