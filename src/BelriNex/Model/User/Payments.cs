/*
 * Keeps a user's purchase history and applies purchases: it grants gems, gold and free buildings,
 * and decides which shop goods may still be bought. Payment is the entry point; it rejects
 * repeated orders and then calls Add. Changes go through IUserContext, which also supplies config
 * and building counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Net;
using JetBrains.Annotations;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public class Payments
	{
		public delegate void OnAddResources(Cost[] resources, int extraBuildingDescriptionId);
		public event OnAddResources OnAdd;
		public const float FirstPaymentBonusPercent = 0.5f;
		private readonly IUserContext _user;
		[Version(2, 0)] public int Total;
		[Version(1, 0)] public IList<Payment> Value = new List<Payment>();
		[Version(3, 0)] public IList<int> FreeBuildings = new List<int>();

		public Payments(IUserContext user)
		{
			_user = user;
		}

		public bool HasPurchases
		{
			get { return Value != null && Value.Count > 0; }
		}

		public int Count
		{
			get { return Value == null ? 0 : Value.Count; }
		}

		/// <summary>
		/// Only the first purchase of a simple good gets 3/2 of its amount, with integer division:
		/// 100 becomes 150 and 5 becomes 7.
		/// </summary>
		public int CalcAmount(RealGood good)
		{
			int amount = good.Amount;
			if(Count == 0 && good.Simple)
			{
				amount = amount * 3/2;
			}
			return amount;
		}

		/// <summary>
		/// Grants resources through the user context, appends the payment, adds the price to Total
		/// and then raises OnAdd. The descId passed to OnAdd is 0 when the good grants no building.
		/// </summary>
		public int Add(Payment payment, RealGood? good = null)
		{
			if (good == null)
			{
				good = FindGood(payment.ItemId);
			}

			int descId = 0;
			List<Cost> res = new List<Cost>();

			SpecialBuilding extraBuilding = good.Value.Extra.ExtraBuilding();
			// Recorded in FreeBuildings so Available counts it against the building limit before
			// it is built.
			if (extraBuilding != 0)
			{
				descId = _user.Config.Building[extraBuilding].DescriptionId;
				FreeBuildings.Add(descId);
			}
			if (good.Value.Extra.IsHq() && good.Value.ExtraCount > 0)
			{
				res.Add(new Cost(ResourceId.Gold, good.Value.ExtraCount));
			}

			int amount = CalcAmount(good.Value);
			res.Add(new Cost(ResourceId.Gems, amount));
			foreach (Cost r in res)
			{
				_user.Give(r, ResourceChangeReason.BuyGems);
			}

			Value.Add(payment);
			Total += good.Value.Price;
			_user.SetModified(UserBlock.Payments);
			if (OnAdd != null)
			{
				OnAdd(res.ToArray(), descId);
			}
			return amount;
		}

		/// <summary>
		/// Each non-None Extra kind can be bought only once. The builder goods also need exactly 2
		/// builders (for Builder) or exactly 3 (for Builder2). HQ packs must match the current HQ
		/// level, and built plus free buildings of that kind must stay below the count allowed at
		/// that level.
		/// </summary>
		public bool Available(RealGood good)
		{
			if (good.Extra != RealGoodExtra.None)
			{
				for (int i = 0; i != Value.Count; i++)
				{
					RealGood? param = _user.Config.Shop.FindGood(Value[i].ItemId);
					if (param != null)
					{
						if (param.Value.Extra == good.Extra)
						{
							return false;
						}
					}
				}
			}
			if (good.Extra == RealGoodExtra.Builder)
			{
				BuildingDescription param;
				param = _user.Config.Building[SpecialBuilding.Builder];

				int count = _user.CountBuildings(param);

				if (count != 2)
				{
					return false;
				}
			}
			if (good.Extra == RealGoodExtra.Builder2)
			{
				BuildingDescription param;
				param = _user.Config.Building[SpecialBuilding.Builder];

				int count = _user.CountBuildings(param);

				if (count != 3)
				{
					return false;
				}
			}
			if (good.Extra.IsHq())
			{
				int curHq = _user.HqLevel;
				if (curHq != good.Extra.Hq())
				{
					return false;
				}
				BuildingDescription desc = _user.Config.Building[good.Extra.ExtraBuilding()];
				if (_user.CountBuildings(desc) + FreeBuildings.Sum(b => b == desc.Id ? 1 : 0) >= desc.AvailableCount(curHq))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// An unknown item id throws before the duplicate check. A repeated type and orderId pair
		/// returns false and grants nothing.
		/// </summary>
		public bool Payment(UserCredentialsType type, string itemId, string orderId, out Payment payment, out RealGood good)
		{
			good = FindGood(itemId);
			if (Value != null)
			{
				for (int i = 0; i != Value.Count; i++)
				{
					if (Value[i].Type == type)
					{
						if (Value[i].OrderId == orderId)
						{
							payment = default(Payment);
							return false;
						}
					}
				}
			}
			else
			{
				Value = new List<Payment>();
			}
			payment = new Payment
			{
				Type = type,
				OrderId = orderId,
				ItemId = itemId,
				Time = System.DateTime.UtcNow
			};
			Add(payment, good);

			return true;
		}

		[NotNull]
		private RealGood FindGood([NotNull] string itemId)
		{
			RealGood? realGood = _user.Config.Shop.FindGood(itemId);
			if(realGood == null)
			{
				throw new System.Exception(string.Format("Unknown good: {0}", itemId));
			}
			return realGood.Value;
		}

		/// <summary>
		/// Payments for items missing from the shop are skipped; on equal prices the earliest one
		/// is kept.
		/// </summary>
		public RealGood? MostExpensivePayment()
		{
			if (Value == null || Value.Count == 0)
			{
				return null;
			}
			RealGood? maxGood = null;
			for (int i = 0; i < Value.Count; ++i)
			{
				RealGood? curGood = _user.Config.Shop.FindGood(Value[i].ItemId);
				if (curGood == null)
				{
					continue;
				}
				if (maxGood != null && maxGood.Value.Price >= curGood.Value.Price)
				{
					continue;
				}
				maxGood = curGood;
			}
			return maxGood;
		}

		/// <summary>
		/// Lists the prices in order, such as "5$,20$", and skips unknown items; it returns "0"
		/// when there are no payments.
		/// </summary>
		public string ToDollarsString()
		{
			if (Value == null || Value.Count == 0)
			{
				return "0";
			}
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < Value.Count; ++i)
			{
				RealGood? good = _user.Config.Shop.FindGood(Value[i].ItemId);
				if (good == null)
				{
					continue;
				}
				if (builder.Length != 0)
				{
					builder.Append(",");
				}
				builder.Append(good.Value.Price).Append("$");
			}
			return builder.ToString();
		}
	}
}
