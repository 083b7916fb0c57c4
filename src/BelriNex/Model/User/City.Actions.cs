/*
 * Extension methods on User that check and optionally carry out player actions on the city:
 * renaming, changing country, buying resources and shields, destroying units, paying for an
 * attack, clearing graves and obstacles, and collecting a clan war reward. Each action takes a
 * doIt flag. With it false, the method only runs the checks and returns the reply, so the same
 * call can preview whether the action would succeed. With it true, state changes only once every
 * check has passed. Shield purchases share the user's list of last purchase times per length:
 * LastShieldPurchaseIndex reads it to enforce a cooldown, and BuyShield updates it.
 */
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public static class CityActions
	{
		public static ChangeCityReply Rename(this User user, string name, bool doIt)
		{
			// Failed rules are OR-ed together so the caller sees all of them at once. For example,
			// a 2-character name with RenameCounter 2 returns InvalidCount|AlreadyNamed. Valid
			// names have 3 to 12 characters inclusive.
			var rqo = ChangeCityReply.Success;
			if (name.Length < 3 || name.Length > 12)
				rqo |= ChangeCityReply.InvalidCount;
			// The first rename has no HQ requirement, the second needs HQ level 5 or higher, and
			// any further rename is refused.
			if (user.RenameCounter >= 2)
				rqo |= ChangeCityReply.AlreadyNamed;
			else if (user.RenameCounter >= 1 && BuildingsUtils.HqLevel(user.City.Buildings) < 5)
				rqo |= ChangeCityReply.LowHq;
			if (rqo != ChangeCityReply.Success)
				return rqo;
			if (doIt)
				user.ChangeName(name);
			return ChangeCityReply.Success;
		}

		public static ChangeCityReply ChangeCountry(this User user, int country, bool doIt)
		{
			// The country value is not validated, so the reply is always Success.
			if (doIt)
				user.ChangeCountry(country);
			return ChangeCityReply.Success;
		}

		#region Buy Resource

		public static ChangeCityReply BuyResource(this User user, int count, ResourceId resource, bool featured, bool doIt)
		{
			var city = user.City;
			// A non-positive price means the shop does not sell this resource.
			var cost = city.Config.Shop.ResourcePrice(count, resource);
			if (cost <= 0)
				return ChangeCityReply.InvalidResource;
			if (featured)
				cost = cost * (100 - user.Config.Shop.ResourceDiscount) / 100;
			// Featured offers ignore storage. Otherwise the count is limited to the free capacity,
			// clamped at 0 when the city already holds more than its capacity, so an overfull city
			// can buy nothing.
			var maxCount = featured ? 100000000 : System.Math.Max(0, city.Buildings.ResourceCapacity(resource) - city.Resources.Value[resource]);
			if (count <= 0 || count > maxCount)
				return ChangeCityReply.InvalidCount;
			if (city.Resources.Value.Gems < cost)
				return ChangeCityReply.NoResources;
			if (doIt)
			{
				if (featured)
				{
					var statistics = user.Statistics;
					// Only featured purchases are counted in the spent-gems-on-offers statistic.
					statistics[StatisticId.SpentGemsOffer] += cost;
					user.SetModified(UserBlock.Statistics);
				}
				city.Resources.Add(ResourceId.Gems, -cost, ResourceChangeReason.BuyResource);
				city.Resources.Add(resource, count, ResourceChangeReason.BuyResource);
				user.SetModified(UserBlock.Resources);
			}
			return ChangeCityReply.Success;
		}

		#endregion

		#region Buy Shield

		public static bool ShieldPurchaseRecovered(this User user, System.TimeSpan length)
		{
			bool recovered;
			// Recovered is true when this length was never bought, or when its cooldown has
			// passed.
			LastShieldPurchaseIndex(user, length, out recovered);
			return recovered;
		}

		public static ChangeCityReply BuyShield(this User user, System.TimeSpan length, bool doIt)
		{
			var city = user.City;
			// Lengths missing from the shop config fall back to Price -1 and are rejected as
			// InvalidResource.
			var shield = city.Config.Shop.Shield.FindOrValue(length, new ShieldInfo { Price = -1 });
			if (shield.Price <= 0)
				return ChangeCityReply.InvalidResource;
			bool recovered;
			var index = LastShieldPurchaseIndex(user, length, out recovered);
			if (!recovered)
				return ChangeCityReply.Cooldown;
			// An active shield is extended from its current end rather than from now. For example,
			// a shield ending in 2 hours plus a 1-day purchase ends in 26 hours.
			var shieldEnd = (city.Now > user.Shield ? city.Now : user.Shield) + length;
			if (city.Resources.Value.Gems < shield.Price)
				return ChangeCityReply.NoResources;
			if (doIt)
			{
				if (user.LastShieldPurchase == null)
					user.LastShieldPurchase = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.TimeSpan, System.DateTime>>();
				var pair = new System.Collections.Generic.KeyValuePair<System.TimeSpan, System.DateTime>(length, city.Now);
				// The entry for this length is overwritten in place, so each length keeps only its
				// latest purchase time.
				if (index != -1)
					user.LastShieldPurchase[index] = pair;
				else
					user.LastShieldPurchase.Add(pair);
				city.Resources.Add(ResourceId.Gems, -shield.Price, ResourceChangeReason.BuyShield);
				user.Shield = shieldEnd;
				user.SetModified(UserBlock.Info);
			}
			return ChangeCityReply.Success;
		}

		#endregion

		public static ChangeCityReply DestroyWeapon(this User user, Weapon weapon, bool clan, bool doIt)
		{
			var weapons = user.City.Weapons;
			if (weapon.Count <= 0)
				return ChangeCityReply.InvalidCount;
			if (!clan)
			{
				// Own units are limited by the produced count for type and description. Clan units
				// are also matched by level.
				if (weapon.Count > weapons.CountProduced(weapon.Type, weapon.DescriptionId))
					return ChangeCityReply.InvalidCount;
			}
			else
			{
				if (weapon.Count > weapons.CountClanUnits(weapon.Type, weapon.DescriptionId, weapon.Level))
					return ChangeCityReply.InvalidCount;
			}
			if (doIt)
			{
				if (!clan)
					weapons.Change(weapon.Type, weapon.DescriptionId, -weapon.Count, null);
				else
					weapons.ChangeClanUnit(weapon.Type, weapon.DescriptionId, weapon.Level, -weapon.Count);
			}
			return ChangeCityReply.Success;
		}

		#region Shield

		/// <summary>
		/// Scans the list and returns the first entry with this exact length, or -1 when none
		/// exists. Recovered is true only when that entry's time plus the configured cooldown is
		/// strictly before now; it is also true when there is no entry.
		/// </summary>
		public static int LastShieldPurchaseIndex(this User user, System.TimeSpan length, out bool recovered)
		{
			if (user.LastShieldPurchase != null)
			{
				for (var i = 0; i != user.LastShieldPurchase.Count; ++i)
				{
					var pair = user.LastShieldPurchase[i];
					if (pair.Key == length)
					{
						var shield = user.City.Config.Shop.Shield[length];
						recovered = user.LastShieldPurchase[i].Value + shield.Cooldown < user.City.Now;
						return i;
					}
				}
			}
			recovered = true;
			return -1;
		}

		#endregion

		public static AttackResult PrepareAttack(this User user, bool free, bool shipArmy, bool doIt)
		{
			// With shipArmy set, the attack needs no units of its own.
			if (!shipArmy && !user.City.Weapons.HasUnitsWithClan)
				return AttackResult.NoUnits;
			// The attack cost depends on HQ level. When free is set, both the affordability check
			// and the charge are skipped, but the resources block is still marked modified.
			var cost = user.City.Config.Raid.AttackCost(BuildingsUtils.HqLevel(user.City.Buildings));
			if (!free && !user.City.Resources.CanPay(cost))
				return AttackResult.NoResources;
			if (doIt)
			{
				if (!free)
					user.City.Resources.Take(cost, ResourceChangeReason.Attack);
				user.SetModified(UserBlock.Resources);
			}
			return AttackResult.Success;
		}

		#region Obstacle

		public static ChangeCityReply CollectGraves(this User user, ref int count, bool doIt)
		{
			// Graves are the obstacles with description id 1.
			var foundGraves = user.City.Obstacles.Count(o => o.DescriptionId == 1);
			if (foundGraves == 0)
				return ChangeCityReply.NothingToCollect;
			// A negative count means "take however many there are". Count is overwritten with the
			// real number even when the reply is InvalidCount, so the caller learns the correct
			// value.
			var exact = count < 0 || count == foundGraves;
			count = foundGraves;
			if (!exact)
				return ChangeCityReply.InvalidCount;
			if (doIt)
			{
				user.City.Obstacles.RemoveGraves();
				var descr = user.Config.Obstacle[1];
				// Every grave pays the first reward's count. For example, 4 graves with a reward
				// count of 10 add 40 of RewardResource.
				user.City.Resources.Add(
					descr.RewardResource,
					foundGraves * descr.Rewards[0].Count,
					ResourceChangeReason.CollectGraves);
				user.SetModified(UserBlock.Resources);
			}
			return ChangeCityReply.Success;
		}

		public static ChangeCityReply RemoveObstacle(this User user, int index, bool doIt)
		{
			var city = user.City;
			var obstacles = city.Obstacles;
			var rqo = ChangeCityReply.Success;
			// Busy is set when every worker is occupied.
			if (city.Workers.Count >= city.Workers.Total)
				rqo |= ChangeCityReply.Busy;
			// An out-of-range index returns at once because there is no obstacle to inspect
			// further.
			if (index < 0 || index >= obstacles.Count)
			{
				rqo |= ChangeCityReply.InvalidBuilding;
				return rqo;
			}
			var obstacle = obstacles[index];
			var descr = obstacle.Description;
			// Graves cannot be removed here; CollectGraves handles them.
			if (descr.Id == 1)
				rqo |= ChangeCityReply.InvalidBuilding;
			if (!city.Resources.CanPay(descr.CollectCost))
				rqo |= ChangeCityReply.NoResources;
			rqo |= city.Workers.CanBeTouched(obstacle);
			// The work is not finished here. A worker is assigned to the obstacle, and the change
			// is announced to the workers' obstacle list.
			if (doIt && rqo == ChangeCityReply.Success)
			{
				city.Resources.Take(descr.CollectCost, ResourceChangeReason.RemoveObstacle);
				var worker = new WorkerObstacle(obstacle);
				city.Workers.Add(worker);
				city.Workers.Obstacles.NotifyChanged(obstacle);
			}
			return rqo;
		}

		public static ObstaclesInfo ObstaclesInfo(this User user)
		{
			var obstacles = user.City.Obstacles;
			var info = new System.Collections.Generic.List<ObstacleInfo>(obstacles.Count);
			for (var i = 0; i != obstacles.Count; ++i)
			{
				info.Add(new ObstacleInfo
				{
					Description = obstacles[i].DescriptionId,
					Index = obstacles[i].Index,
					Reward = obstacles[i].Reward
				});
			}
			return new ObstaclesInfo
			{
				NextObstacle = obstacles.NextObstacle,
				RandomSeed = obstacles.RandomSeed,
				RandomStep = obstacles.RandomStep,
				List = info
			};
		}

		#endregion

		public static ChangeCityReply CollectClanWarReward(this User user, bool doIt)
		{
			// A null reward means there is nothing pending to collect.
			if (user.City.Resources.ClanWarReward == null)
				return ChangeCityReply.NoResources;
			if (doIt)
				user.City.Resources.CollectClanWarReward();
			return ChangeCityReply.Success;
		}
	}
}
