/*
 * Orders ResourcePrice entries by ascending Count, for the binary search in
 * ShopConfig.ResourcePrice.
 */
using System.Collections.Generic;

namespace BelriNex.Model.Config
{
    internal class ResourcePriceComparer : IComparer<ResourcePrice>
    {
        public int Compare(ResourcePrice x, ResourcePrice y)
        {
            return x.Count - y.Count;
        }
    }


}
