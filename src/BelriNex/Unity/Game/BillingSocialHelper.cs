/*
 * Formats real-money shop prices for the active social network and turns shop goods into purchase
 * lots. Init runs once per session: when the network is a VkontakteManager, it requests display
 * strings for every RealGoods price, and the callback stores them in _cachedCurrency. GetCost then
 * prefers those strings over the localized fallback. The other known platforms need no request.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using Unity.Localization;
using Unity.Social;

namespace BelriNex.Unity.Game
{
	public static class BillingSocialHelper
	{
		/// <summary>
		/// Maps an integer price to its display string. It stays null until the asynchronous
		/// request answers, so until then GetCost falls back to LangUtils.
		/// </summary>
		private static Dictionary<int, string> _cachedCurrency;

		public static void Init()
		{
			// Returning when the cache is already filled keeps repeated calls from sending the
			// request again.
			if (Share.Socnet == null || _cachedCurrency != null)
				return;

			if (Share.Client == null)
			{
				UnityEngine.Debug.LogError("Share.Client is null");
				return;
			}
			var cityConfig = Share.ConfigCity;
			if (cityConfig.Shop == null)
			{
				UnityEngine.Debug.LogError("Share.ConfigCity.Shop is null");
				return;
			}

			if (Share.Socnet is VkontakteManager)
			{
				var vk = (VkontakteManager) Share.Socnet;
				var prices = Share.ConfigCity.Shop.RealGoods.Select(good => good.VkPrice()).ToArray();
				vk.OrdersGetAmount(prices, OnVkontakteOrders);
				return;
			}
			if (Share.Socnet.Type == SocnetPlatform.Odnoklassniki)
				return;
			if (Share.Socnet.Type == SocnetPlatform.Facebook || Share.Socnet.Type == SocnetPlatform.Steam)
				return;
			UnityEngine.Debug.LogError("BillingSocialHelper. Unknown socnet=" + Share.Socnet);
		}

		public static string GetCost(RealGood good, float mul = 1)
		{
			if (Share.Socnet == null)
				return null;
			if (Share.Socnet.Type == SocnetPlatform.Vkontakte)
			{
				// The cache is keyed by the truncated product of price and multiplier; for
				// example, VkPrice 10 with mul 1.5 looks up 15.
				var v = (int) (good.VkPrice() * mul);
				if (_cachedCurrency != null && _cachedCurrency.ContainsKey(v))
					return _cachedCurrency[v];
				return LangUtils.Lang("BuyGems.Currency.Vk", v);
			}
			if (Share.Socnet.Type == SocnetPlatform.Odnoklassniki)
				return LangUtils.Lang("BuyGems.Currency.Ok", (int) (good.OkPrice() * mul));
			if (Share.Socnet.Type == SocnetPlatform.Facebook)
				return LangUtils.Lang("BuyGems.Currency.Fb", (int) (good.FbPrice() * mul));
			if (Share.Socnet.Type == SocnetPlatform.Steam)
				return LangUtils.Lang("BuyGems.Currency.Fb", (int) (good.SteamPrice() * mul));
			return null;
		}

		public static SocialBuyLot RealGoodToSocial(this RealGood item)
		{
			// Expects Share.Socnet to be set; an unmatched platform logs an error and uses the
			// base Price.
			float price;
			if (Share.Socnet.Type == SocnetPlatform.Vkontakte)
				price = item.VkPrice();
			else if (Share.Socnet.Type == SocnetPlatform.Odnoklassniki)
				price = item.OkPrice();
			else if (Share.Socnet.Type == SocnetPlatform.Facebook)
				price = item.FbPrice();
			else if (Share.Socnet.Type == SocnetPlatform.Steam)
				price = item.SteamPrice();
			else
			{
				UnityEngine.Debug.LogError("RealGoodToSocial Undefined socnet=" + Share.Socnet);
				price = item.Price;
			}

			return new SocialBuyLot
				{
					Name = item.Id,
					Id = item.Amount,
					Cost = price,
					Description = Lang.Instance["BuyGems", item.Id],
				};
		}

		private static void OnVkontakteOrders(Dictionary<int, string> d)
		{
			_cachedCurrency = d;
		}
	}
}
