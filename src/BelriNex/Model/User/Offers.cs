/*
 * Tracks one player's current special offer, when it ends, and the results of the last five
 * offers. It picks the next offer either from what the client reports or by a weighted random draw
 * on the server. Entered is the main entry point: once OfferEndTime is in the past, it closes the
 * old offer and draws a new one with ServerOfferChoose. Setup must run before any method that
 * changes state, because Modified marks the user's Info block through the stored reference. The
 * two thread-static scratch lists are reused on each call of the draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Objects;

namespace BelriNex.Model.User
{
	public class Offers
	{
		/// <summary>
		/// Type Uninited means the offer has not yet been loaded from the client, and Type None
		/// means there is no active offer.
		/// </summary>
		public SpecialOffer CurrentOffer;
		/// <summary>
		/// Holds at most five entries, oldest first, trimmed by ResetOffer; index i lines up with
		/// PreviousOfferResults[i].
		/// </summary>
		public List<string> PreviousOffers = new List<string>();
		public List<bool> PreviousOfferResults = new List<bool>();
		public DateTime OfferEnd;
		private ModifiedBlocks<User> _modified;
		/// <summary>
		/// When set, Limit shortens every offer to three minutes and ServerOfferChoose drops its
		/// cooldowns to zero.
		/// </summary>
		public bool Debug;

		/// <summary>
		/// Filled with offer and weight pairs by AddOption. It is created lazily in
		/// ServerOfferChoose, so AddOption only works after that method has started on the current
		/// thread.
		/// </summary>
		[ThreadStatic]
		private static List<KeyValuePair<SpecialOffer, int>> _rndList;

		[ThreadStatic]
		private static List<SpecialOffer> _tempList;

		/// <summary>
		/// Runs only while the offer is still Uninited, so calling it again later does nothing. An
		/// id that does not parse leaves no offer, and a MinValue start time leaves OfferEnd at
		/// MinValue, which counts as already expired.
		/// </summary>
		public void InitFromClient(ShopConfig config, string lastOfferId, DateTime offerLastStart)
		{
			if (CurrentOffer.Type == OfferType.Uninited)
			{
				SpecialOffer? offer = SpecialOffer.FromString(lastOfferId, config);
				if (offer == null)
				{
					CurrentOffer.Type = OfferType.None;
				}
				else
				{
					CurrentOffer = offer.Value;
				}
				if (offerLastStart == DateTime.MinValue)
				{
					OfferEnd = DateTime.MinValue;
				}
				else
				{
					OfferEnd = offerLastStart + Limit(CurrentOffer.Limit(config));
				}
				Modified();
			}
		}

		public void Setup(ModifiedBlocks<User> modified)
		{
			_modified = modified;
		}

		private void Modified()
		{
			_modified.Set(UserBlock.Info);
		}

		public bool SetByAdmin(string id, DateTime now, ShopConfig config)
		{
			SpecialOffer? offer = SpecialOffer.FromString(id, config);
			if (offer == null)
			{
				return false;
			}
			CurrentOffer = offer.Value;
			// The end is counted from the admin's now, not from any earlier start time.
			OfferEnd = now + Limit(CurrentOffer.Limit(config));
			Modified();
			return true;
		}

		/// <summary>
		/// Records the offer (unless none is active) with whether it was bought. OfferEnd is pulled
		/// back to now at most, so the cooldown in ServerOfferChoose starts from the reset rather
		/// than from the planned end.
		/// </summary>
		public void ResetOffer(DateTime now, bool bought)
		{
			if (!CurrentOffer.IsNone)
			{
				PreviousOffers.Add(CurrentOffer.ToString());
				PreviousOfferResults.Add(bought);
				if (PreviousOffers.Count > 5)
				{
					PreviousOffers.RemoveRange(0, PreviousOffers.Count - 5);
				}
				if (PreviousOfferResults.Count > 5)
				{
					PreviousOfferResults.RemoveRange(0, PreviousOfferResults.Count - 5);
				}
			}
			if (OfferEnd > now)
			{
				OfferEnd = now;
			}
			CurrentOffer.Type = OfferType.None;
			Modified();
		}

		/// <summary>
		/// Accepts only RealGood offers whose good exists and is an HQ pack or the builder good;
		/// otherwise it returns false and changes nothing.
		/// </summary>
		public bool SetByClient(SpecialOffer offer, DateTime now, ShopConfig config)
		{
			if (offer.Type == OfferType.RealGood)
			{
				RealGood? realGood = config.FindGood(offer.GoodId);
				if (realGood != null)
				{
					RealGood good = realGood.Value;
					if (good.Extra.IsHq() || realGood.Value.Extra == RealGoodExtra.Builder)
					{
						CurrentOffer = offer;
						OfferEnd = now + Limit(CurrentOffer.Limit(config));
						Modified();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The offer ends when OfferEndTime is before now. An unavailable offer, or one ending more
		/// than seven days out, reports MinValue, so it is replaced at once. If no new offer is
		/// drawn, the type stays None and OfferEnd keeps its reset value.
		/// </summary>
		public void Entered(User user)
		{
			if (OfferEndTime(user) < user.Now)
			{
				if (!CurrentOffer.IsNone)
				{
					ResetOffer(user.Now, false);
				}
				SpecialOffer? randomOffer = ServerOfferChoose(user);
				if (randomOffer != null)
				{
					CurrentOffer = randomOffer.Value;
					OfferEnd = user.Now + Limit(CurrentOffer.Limit(user.Config.Shop));
					Modified();
				}
			}
		}

		private bool FastOffers()
		{
			return Debug;
		}

		/// <summary>
		/// Returns MinValue whenever the offer should be treated as expired.
		/// </summary>
		public DateTime OfferEndTime(User user)
		{
			if (CurrentOffer.IsNone)
			{
				return DateTime.MinValue;
			}
			if (!Available(user, CurrentOffer))
			{
				return DateTime.MinValue;
			}
			if (OfferEnd > user.Now + TimeSpan.FromDays(7.0))
			{
				return DateTime.MinValue;
			}
			return OfferEnd;
		}

		private TimeSpan Limit(TimeSpan limit)
		{
			if (FastOffers())
			{
				return TimeSpan.FromMinutes(3.0);
			}
			return limit;
		}

		/// <summary>
		/// Offers tied to a good pass only if Payments allows that good; an id not found in the
		/// shop does not block it. Upgrade offers also need an upgradable weapon whose next and
		/// current upgrade levels are equal.
		/// </summary>
		public bool Available(User user, SpecialOffer offer)
		{
			if (offer.GoodId != null)
			{
				RealGood? good = user.Config.Shop.FindGood(offer.GoodId);
				if (good != null && !user.Payments.Available(good.Value))
				{
					return false;
				}
			}
			if (offer.Type == OfferType.UnitUpgrade || offer.Type == OfferType.SpellUpgrade)
			{
				if (!CityUtils.CanUpgradeWeapon(user.City, offer.WeaponType, offer.WeaponId, user.Config))
				{
					return false;
				}
				var desc = user.Config.GetWeaponDescription(offer.WeaponType, offer.WeaponId);
				if (CityUtils.GetNextUpgradeLevel(user.City, desc) != CityUtils.GetCurrentUpgradeLevel(user.City, desc))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The timeout is zero, so the check below returns null only when now is before the
		/// tutorial completion time. The builder good is offered to players with no payments,
		/// within its limit after the tutorial, and, when later is set, only if the nearest worker
		/// is more than five minutes away. Otherwise it falls back to the HQ pack for the current
		/// HQ level, if one exists and is available.
		/// </summary>
		public SpecialOffer? ClientOfferChoose(User user, bool later)
		{
			if (user.Pve.Quests.HasTutorial)
			{
				return null;
			}
			TimeSpan timeout = TimeSpan.FromMinutes(0.0);
			ShopConfig shop = user.Config.Shop;
			RealGood builder = shop.FindGood("builder1").Value;
			if (user.Now - user.Pve.Quests.TutorialCompleteTime < timeout)
			{
				return null;
			}
			bool tillHasTime = user.Now - (user.Pve.Quests.TutorialCompleteTime + timeout) < Limit(builder.Limit);
			bool hasTime = !later || user.City.Workers.NearestAvailable > TimeSpan.FromMinutes(5.0);
			if (user.Payments.Available(builder))
			{
				if (user.Payments.Count == 0)
				{
					if (tillHasTime)
					{
						if (hasTime)
						{
							return SpecialOffer.FromGood(builder.Id);
						}
					}
				}
			}
			RealGood? hqPack = shop.FindGood("hq" + user.HqLevel);
			if (hqPack != null && user.Payments.Available(hqPack.Value))
			{
				return SpecialOffer.FromGood(hqPack.Value.Id);
			}
			return null;
		}

		/// <summary>
		/// The weight is cast to int, so it is truncated: 5 × 0.2 becomes 1, and weights below 1
		/// become 0.
		/// </summary>
		private static void AddOption(RealGood? good, double weight)
		{
			if (good == null)
			{
				return;
			}
			_rndList.Add(new KeyValuePair<SpecialOffer, int>(SpecialOffer.FromGood(good.Value.Id), (int) weight));
		}

		private static void AddOption(SpecialOffer offer, double weight)
		{
			_rndList.Add(new KeyValuePair<SpecialOffer, int>(offer, (int) weight));
		}

		public SpecialOffer? ServerOfferChoose(User user)
		{
			if (user.Pve.Quests.HasTutorial)
			{
				return null;
			}
			// Needs at least three days since the tutorial, then three days since the last
			// OfferEnd, or five days for paying players; in Debug these cooldowns are zero.
			if (user.Now - user.Pve.Quests.TutorialCompleteTime < TimeSpan.FromDays(3.0))
			{
				return null;
			}
			bool offerLong = user.Now - OfferEnd > (FastOffers() ? TimeSpan.FromMinutes(0.0) : TimeSpan.FromDays(5.0));
			bool offerNormal = user.Now - OfferEnd > (FastOffers() ? TimeSpan.FromMinutes(0.0) : TimeSpan.FromDays(3.0));
			if (!offerNormal)
			{
				return null;
			}
			if (_rndList == null)
			{
				_rndList = new List<KeyValuePair<SpecialOffer, int>>();
			}
			if (_tempList == null)
			{
				_tempList = new List<SpecialOffer>();
			}
			// Cleared before the early return below, so results from an earlier call never leak
			// into this one.
			_rndList.Clear();
			if (user.Payments.Count > 0 && !offerLong)
			{
				return null;
			}
			var builderDescription = user.Config.Building[SpecialBuilding.Builder];
			int buildersCount = user.City.Buildings.CountType(builderDescription);
			// Sets gems to SpentGems minus the BuilderCosts entries for the third builder up to
			// the current builder count, then minus gems spent on offers, floored at 0.
			int weLost = user.City.Buildings.Cost(builderDescription, 1).Value;
			long gems = user.Statistics[StatisticId.SpentGems];
			for (int skip = 3; skip <= buildersCount; skip++)
			{
				gems -= user.Config.Building.BuilderCosts[skip];
			}
			gems -= user.Statistics[StatisticId.SpentGemsOffer];
			if (gems < 0)
			{
				gems = 0;
			}
			// Compares against six gems per day since registration: after 10 days, spending under
			// 60 counts as low. Low spenders keep full weights and aim for the next builder's
			// cost; others get 0.2 on the first gem pack.
			bool gemsForBuilders = gems < (user.Now - user.Registered).TotalDays * 6;
			int townHallGems = user.City.Resources.Value[ResourceId.Gems];
			RealGood? maxPayment = user.Payments.MostExpensivePayment();
			int targetTownHallGem = 200;
			float weightsMultiply = 1f;
			if (gemsForBuilders)
			{
				targetTownHallGem = weLost;
			}
			else
			{
				weightsMultiply = 0.2f;
			}
			ShopConfig shop = user.Config.Shop;
			if (weLost > townHallGems)
			{
				RealGood? buildersOffer = shop.FindGood("builder1");
				RealGood good = buildersOffer.Value;
				if (user.Payments.Available(good))
				{
					AddOption(buildersOffer, 100);
				}
				buildersOffer = shop.FindGood("builder2");
				good = buildersOffer.Value;
				if (user.Payments.Available(good))
				{
					AddOption(buildersOffer, 70);
				}
			}
			if (user.Payments.Count > 0 && townHallGems < targetTownHallGem)
			{
				if (maxPayment == null)
				{
					AddOption(shop.FindGood("gems1plus"), 5 * weightsMultiply);
					AddOption(shop.FindGood("gems2plus"), 10);
					AddOption(shop.FindGood("gems3plus"), 10);
				}
				else if (maxPayment.Value.Price <= 60)
				{
					if (maxPayment.Value.Price > 30)
					{
						AddOption(shop.FindGood("gems5plus"), 40);
					}
					else if (maxPayment.Value.Price > 15)
					{
						AddOption(shop.FindGood("gems4plus"), 40);
					}
					else
					{
						AddOption(shop.FindGood("gems3plus"), 40);
					}
				}
			}
			// Lowers currency and upgrade weights as spending and payments grow. With 1000 gems
			// and one payment, mul is 1000/3000 ≈ 0.333. With more than 1000 town hall gems, it is
			// multiplied by 0.2 to about 0.067, giving gold a weight of 6. Below 300 town hall
			// gems, mul is reset to 1.
			double mul = 1000.0 / (1000L + gems + user.Payments.Count * 1000);
			if (user.Payments.Count > 0)
			{
				if (townHallGems > 1000)
				{
					mul *= 0.2;
				}
				else if (townHallGems > 500)
				{
					mul *= 0.4;
				}
			}
			if (townHallGems < 300)
			{
				mul = 1;
			}
			if (user.HqLevel >= 5)
			{
				SpecialOffer gold1 = new SpecialOffer {Type = OfferType.Gold};
				if (Available(user, gold1))
				{
					AddOption(gold1, 100 * mul);
				}
				SpecialOffer gold2 = new SpecialOffer {Type = OfferType.Steam};
				if (Available(user, gold2))
				{
					AddOption(gold2, 70 * mul);
				}
			}
			// Gathers every available unit and spell upgrade up to the highest factory levels,
			// then adds only one random pick, weighted 150 × mul.
			if (user.City.Buildings.HasBuilding(SpecialBuilding.Laboratory, 1))
			{
				SpecialOffer weaponUpgrade = default(SpecialOffer);
				_tempList.Clear();
				weaponUpgrade.Type = OfferType.UnitUpgrade;
				int maxFactoryLevel = user.City.Buildings.MaxLevel(SpecialBuilding.Factory);
				for (int weaponId = 1; weaponId <= maxFactoryLevel; weaponId++)
				{
					weaponUpgrade.WeaponId = weaponId;
					if (Available(user, weaponUpgrade))
					{
						_tempList.Add(weaponUpgrade);
					}
				}
				weaponUpgrade.Type = OfferType.SpellUpgrade;
				int maxSpellFactoryLevel = user.City.Buildings.MaxLevel(SpecialBuilding.SpellFactory);
				for (int weaponId = 1; weaponId <= maxSpellFactoryLevel; weaponId++)
				{
					weaponUpgrade.WeaponId = weaponId;
					if (Available(user, weaponUpgrade))
					{
						_tempList.Add(weaponUpgrade);
					}
				}
				if (_tempList.Count > 0)
				{
					AddOption(_tempList[global::Common.Nexus.Random.Next(_tempList.Count)], 150 * mul);
				}
			}
			if (_rndList.Count == 0)
			{
				return null;
			}
			// Weighted pick: with weights 100 and 70, sum is 170. An rnd of 50 gives 50 − 100 ≤ 0,
			// so the first entry is chosen. An rnd of 120 leaves 20, then 20 − 70 ≤ 0, so the
			// second is chosen.
			int sum = _rndList.Sum(v => v.Value);
			if (sum == 0)
			{
				return null;
			}
			int rnd = global::Common.Nexus.Random.Next(sum);
			foreach (KeyValuePair<SpecialOffer, int> keyValuePair in _rndList)
			{
				rnd -= keyValuePair.Value;
				if (rnd <= 0)
				{
					return keyValuePair.Key;
				}
			}
			return null;
		}
	}
}
