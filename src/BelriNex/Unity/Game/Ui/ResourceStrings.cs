/*
 * Builds rich-text strings that pair amounts with inline sprite tags, either for one resource or
 * for every non-zero resource in a Resources set, joined by spaces.
 */
using System.Collections.Generic;
using BelriNex.Model.Types;
using Unity.Localization;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Resource amounts as TextMeshPro rich text: the amount followed by the resource's icon from
    /// the TextImages sprite asset. "WithSpace" forms group the digits by thousands.
    /// </summary>
    public static class ResourceStrings
    {
        public static string ToResourceStringWithSpaces(this int amount, ResourceId resource)
        {
            return amount.ToStringWithSpaces() + " " + Icon(resource);
        }

        public static string ToResourceStringWithSpaces(this int amount, ResourceId resource, Color color)
        {
            // Only the amount is tinted, and the colour's alpha is dropped because only RGB goes
            // into the tag.
            return "<#" + ColorUtility.ToHtmlStringRGB(color) + ">" + amount.ToStringWithSpaces() + "</color> " + Icon(resource);
        }

        public static string ToResourcesString(this Resources resources)
        {
            return Join(resources, false);
        }

        public static string ToResourcesStringWithSpace(this Resources resources)
        {
            return Join(resources, true);
        }

        /// <summary>
        /// A reward reads like the resources it gives.
        /// </summary>
        public static string ToRewardStringWithSpaces(this Resources resources)
        {
            return Join(resources, true);
        }

        private static string Join(Resources resources, bool withSpaces)
        {
            var parts = new List<string>();
            // Parts follow the order of Resources.All; zero amounts are skipped but negative ones
            // are kept, and a set with no non-zero amount gives an empty string.
            foreach (var id in Resources.All)
            {
                var amount = resources[id];
                if (amount != 0)
                    parts.Add((withSpaces ? amount.ToStringWithSpaces() : amount.ToString()) + " " + Icon(id));
            }
            return string.Join(" ", parts.ToArray());
        }

        private static string Icon(ResourceId resource)
        {
            // Sprite names are the enum name in lower case, except Gems, which maps to "gem"
            // rather than "gems".
            return "<sprite=\"TextImages\" name=\"" + (resource == ResourceId.Gems ? "gem" : resource.ToString().ToLowerInvariant()) + "\">";
        }
    }
}
