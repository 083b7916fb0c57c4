/*
 * Holds shop settings loaded through the shared config serialization and answers shop queries over
 * them: interpolated gold and steam prices, lookup of goods by id, lookup of categories by item
 * id, and the display order of categories. ResourcePrice needs ResourcePrices to hold at least one
 * entry, sorted by ascending Count, so the binary search with the static comparer works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class ShopConfig : ConfigItem
    {
        public const uint Sign = 0x30E70009;

        public IDictionary<string, int[]> Categories;
        public IDictionary<TimeSpan, ShieldInfo> Shield;
        public TreasureInfo[] Treasure;
        public ResourcePrice[] ResourcePrices;
        public RealGood[] RealGoods;
        public int Discount;
        public int ResourceDiscount;
        public int UpgradeDiscount;

        public ShopConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Shop, Sign, new ConfigSerialization<ShopConfig>(ioProvider))
        {
        }

        /// <summary>
        /// Returns -1 for anything but gold or steam. An exact Count match costs Price times m. Any
        /// other count is interpolated linearly between neighbouring entries, with a point (0, 0)
        /// below the first, and the m-scaled difference is rounded up. Example with entries (100,
        /// 10) and (1000, 50), count 500, m 1: dc is 900, dp is 40 × 400 = 16000, and (16000 + 899)
        /// / 900 = 18, so the price is 28.
        /// </summary>
        public int ResourcePrice(int count, ResourceId resource, int m = 1)
        {
            if (resource != ResourceId.Gold && resource != ResourceId.Steam)
                return -1;

            int i = Array.BinarySearch(ResourcePrices, new ResourcePrice { Count = count }, ResourcePriceComparer);
            if (i >= 0)
                return ResourcePrices[i].Price * m;

            // Not an exact match: ~i is the index of the first entry with a larger Count. A count
            // above the last entry makes i equal the length, so the last segment is extended
            // instead.
            i = ~i;
            if (i == ResourcePrices.Length)
                i = ResourcePrices.Length - 1;
            var left = (i > 0) ? ResourcePrices[i - 1] : new ResourcePrice { Count = 0, Price = 0 };
            var right = ResourcePrices[i];
            int dc = right.Count - left.Count;
            long dp = (long)(right.Price - left.Price) * (count - left.Count);
            return left.Price * m + (int)((dp * m + dc - 1) / dc);
        }

        private static readonly IComparer<ResourcePrice> ResourcePriceComparer = new ResourcePriceComparer();

        public RealGood? FindGood(string id)
        {
            for (int i = 0; i != RealGoods.Length; ++i)
            {
                if (RealGoods[i].Id == id)
                    return RealGoods[i];
            }

            return null;
        }

        public string FindCategory(int id)
        {
            // Returns the first category key whose id array holds id, in dictionary order, or null
            // when none does.
            return Categories.Keys.FirstOrDefault(key => Categories[key].Contains(id));
        }

        /// <summary>
        /// Always yields treasure and shield. Resources, defence, army and decorations follow only
        /// when configured, then every other key once in dictionary order.
        /// </summary>
        public IEnumerable<string> GetShopCategories()
        {
            var categories = new List<string>(Categories.Select(pair => pair.Key));
            yield return "treasure";

            if (categories.Remove("resources"))
                yield return "resources";

            yield return "shield";

            if (categories.Remove("defence"))
                yield return "defence";
            if (categories.Remove("army"))
                yield return "army";
            if (categories.Remove("decorations"))
                yield return "decorations";
            
            foreach (var cat in categories)
                yield return cat;
        }
    }
}
