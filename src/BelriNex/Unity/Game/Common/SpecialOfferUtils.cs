/*
 * Extension helpers that classify SpecialOffer values (gems, builder, HQ, lab and resource
 * offers), pick the profit label and gem prices, and split a gems good into base amount and bonus
 * by comparing it with the regular shop good of the same pack number. Pack-id helpers map an
 * amount to a gems pack index; the gold and steam helpers return a fixed value.
 */
using System.Text.RegularExpressions;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;

namespace BelriNex.Unity.Game.Common
{
	public static class SpecialOfferUtils
	{
		public const string Builder1FakeId = "builder1old";
		
		public static bool IsGemsOffer(this SpecialOffer value)
		{
			// The offer's resolved good id is matched case-insensitively on the "gems" prefix.
			return value.Type == OfferType.RealGood && PaymentUtils.Good(value).Id.ToLower().StartsWith("gems");
		}
		
		public static bool IsBuilderOffer(this SpecialOffer value)
		{
			return value.Type == OfferType.RealGood && PaymentUtils.Good(value).Extra.IsBuilder();
		}
		
		public static bool IsBuilder1Offer(this SpecialOffer value)
		{
			// These GoodId checks are exact, case-sensitive comparisons and do not look at the
			// offer type.
			return value.GoodId == "builder1";
		}
		
		public static bool IsBuilder2Offer(this SpecialOffer value)
		{
			return value.GoodId == "builder2";
		}
		
		public const string Builder1PlusFakeId = "gems2";
		
		public static bool IsBuilder1PlusOffer(this SpecialOffer value)
		{
			return value.GoodId == "builder1plus";
		}
		
		public static bool IsHqOffer(this SpecialOffer value)
		{
			return value.Type == OfferType.RealGood && PaymentUtils.Good(value).Extra.IsHq();
		}
		
		public static bool IsLabOffer(this SpecialOffer value)
		{
			return value.Type == OfferType.UnitUpgrade || value.Type == OfferType.SpellUpgrade;
		}

		public static bool IsResourceOffer(this SpecialOffer value)
		{
			return value.Type == OfferType.Gold || value.Type == OfferType.Steam;
		}

		public static string GetProfitTextForGood(this SpecialOffer value)
		{
			// The specific builder offers are checked before HQ, so a builder good never gets the
			// HQ profit. A RealGood that matches none of them gets the sale label, and any other
			// offer type gets null.
			if (value.Type == OfferType.RealGood)
			{
				int profit = 0;
				if (value.IsBuilder1Offer())
				{
					profit = 100;
				}
				else if (value.IsBuilder1PlusOffer())
				{
					profit = 300;
				}
				else if (value.IsBuilder2Offer())
				{
					profit = 150;
				}
				else if (value.IsHqOffer())
				{
					profit = 500;
				}
				return profit <= 0 ? "SpecialOffer.Sale".Lang() : "SpecialOffer.Profit".Lang(profit);
			}
			return null;
		}

		public static void OfferGemsCost(this SpecialOffer offerValue, out int oldPrice, out int offerPrice)
		{
			switch (offerValue.Type)
			{
				case OfferType.Gold:
					PaymentUtils.OfferResourcePrices(ResourceId.Gold, out oldPrice, out offerPrice);
					break;
				case OfferType.Steam:
					PaymentUtils.OfferResourcePrices(ResourceId.Steam, out oldPrice, out offerPrice);
					break;
				case OfferType.UnitUpgrade:
				case OfferType.SpellUpgrade:
					PaymentUtils.OfferUnitPrices(offerValue, out oldPrice, out offerPrice);
					break;
				// Offer types without gem pricing report 0 for both prices.
				default:
					oldPrice = 0;
					offerPrice = 0;
					break;
			}
		}

		/// <summary>
		/// Created on first use and then reused for every later call.
		/// </summary>
		private static Regex _gemsRegExp;
		
		public static bool ParseGemsOffer(this RealGood offerValue, out int gemsId, out int offerAmount, out int offerBonus)
		{
			string offerGoodId = offerValue.Id;
			offerAmount = offerValue.Amount;
			if (_gemsRegExp == null)
			{
				_gemsRegExp = new Regex(@"gems(\d+)", RegexOptions.IgnoreCase);
			}
			// Example: good "gems3" with Amount 600, where the shop's regular "gems3" has 500,
			// gives gemsId 3, offerAmount 500 and offerBonus 100. If there is no match or no
			// regular good, the method returns false and offerAmount keeps the offer's own amount.
			GroupCollection gr = _gemsRegExp.Match(offerGoodId).Groups;
			if (gr.Count > 1 && int.TryParse(gr[1].Value, out gemsId))
			{
				RealGood? regular = Share.ConfigCity.Shop.FindGood("gems" + gemsId);
				if (regular != null)
				{
					offerBonus = offerAmount - regular.Value.Amount;
					offerAmount = regular.Value.Amount;
					return true;
				}
			}
			gemsId = 0;
			offerBonus = 0;
			return false;
		}
		
		public static string GetGemsPackName(int id)
		{
			return string.Format("BuyGems.gems{0}", id).Lang();
		}
		
		public static int GetGemsPackIdByAmount(int amount)
		{
			// Amounts map to the first band whose limit they do not exceed. For example, 300 gives
			// 1 and 2500 gives 3; anything above 14000 falls back to 0, the same as a small
			// amount.
			if (amount <= 125)
			{
				return 0;
			}
			if (amount <= 500)
			{
				return 1;
			}
			if (amount <= 1200)
			{
				return 2;
			}
			if (amount <= 2500)
			{
				return 3;
			}
			if (amount <= 6500)
			{
				return 4;
			}
			if (amount <= 14000)
			{
				return 5;
			}
			return 0;
		}
		
		/// <summary>
		/// The amount is ignored; these return a fixed pack index.
		/// </summary>
		public static int GetGoldPackIdByAmount(this int amount)
		{
			return 2;
		}
		
		public static int GetSteamPackIdByAmount(this int amount)
		{
			return 5;
		}
	}
}
