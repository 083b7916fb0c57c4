/*
 * Extension methods that answer UI questions about weapons, buildings, campaign levels and name
 * input. They delegate to the city, user and config reached through Share and to the localisation
 * tables. None of them keeps state; each call reads Share afresh, so they all need Share's client,
 * config and user to be set.
 */
using System;
using System.Linq;
using Common.Nexus;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using UnityEngine.UI;
using City = BelriNex.Model.User.City;

namespace BelriNex.Unity.Game
{
    public static class ShareUtils
    {
        /// <summary>
        /// Pushes onto Share's scene stack, so Share.Init must have run.
        /// </summary>
        public static void Push(this global::Unity.GameEngine.SceneBase scene)
        {
            Share.Scenes.Push(scene);
        }

        /// <summary>
        /// Weight is looked up in the city config by weapon type and id.
        /// </summary>
        public static int Weight(this IWeaponDescription desc)
        {
            return Share.ConfigCity.WeaponWeight(desc.Type, desc.Id);
        }

        public static int LearnedLevel(this IWeaponDescription desc)
        {
            return Share.City.Research.LearnedLevel(desc.Type, desc.Id);
        }

        public static ResearchInfo GetActualResearchInfo(this IWeaponDescription desc)
        {
            return Share.City.GetActualResearchInfo(desc, Share.ConfigCity);
        }

        public static int GetCurrentUpgradeLevel(this IWeaponDescription desc)
        {
            return Share.City.GetCurrentUpgradeLevel(desc);
        }

        public static int NeedUpgradeLabToLevel(this IWeaponDescription desc)
        {
            return Share.City.NeedUpgradeLabToLevel(desc, Share.ConfigCity);
        }

        public static int GetNextUpgradeLevel(this IWeaponDescription desc)
        {
            return Share.City.GetNextUpgradeLevel(desc);
        }

        public static bool IsMaxLevel(this IWeaponDescription weapon)
        {
            return Share.City.IsMaxLevel(weapon, Share.ConfigCity);
        }

        /// <summary>
        /// Price of one building from the city's building costs. Its value is set to 0 when the
        /// description id is among the user's free buildings.
        /// </summary>
        public static Cost Cost(this BuildingDescription bld)
        {
            var result = Share.User.City.Buildings.Cost(bld, 1);
            if(Share.User.Payments.FreeBuildings.Contains(bld.DescriptionId)) result.Value = 0;
            return result;
        }

        public static string DescriptionTxt(this IWeaponDescription desc)
        {
            return global::Unity.Localization.Lang.Instance["Weapon.Desc", desc.Name];
        }

        /// <summary>
        /// Tries the full info text and falls back to the short one when the full text is missing
        /// or empty; the result can still be empty.
        /// </summary>
        public static string DescriptionTxt(this BuildingDescription desc)
        {
            var res = global::Unity.Localization.Lang.Instance.TryGetText("Building.InfoDesc", desc.Name);
            if (string.IsNullOrEmpty(res)) res = global::Unity.Localization.Lang.Instance.TryGetText("Building.ShortInfoDesc", desc.Name);
            return res;
        }

        public static string DisplayName(this IWeaponDescription desc)
        {
            return global::Unity.Localization.Lang.Instance["Weapon", desc.Name];
        }

        public static string DisplayNameWithLevel(this IWeaponDescription desc)
        {
            return global::Unity.Localization.Lang.Instance["Weapon", desc.Name] + ", " + global::Unity.Localization.LangUtils.Lang("Level") + " " + desc.LearnedLevel();
        }

        /// <summary>
        /// The cast to Description throws for other implementations. Buildings use the Building
        /// category and everything else uses Obstacle, and the raw name is returned when no
        /// translation exists.
        /// </summary>
        public static string DisplayName(this ICityObjectDescription desc)
        {
            var d = (Description) desc;
            var cat = desc is BuildingDescription ? "Building" : "Obstacle";
            return global::Unity.Localization.Lang.Instance.ContainsKey(cat, d.Name) ? global::Unity.Localization.Lang.Instance[cat, d.Name] : d.Name;
        }

        public static string DisplayName(this ICityObjectDescription desc, int maxChars)
        {
            var result = desc.DisplayName();
            // Truncates to maxChars including the ellipsis. For example, a 14-character name with
            // maxChars 10 gives 7 characters plus "...". With maxChars under 3 the result is just
            // "...".
            if (result.Length > maxChars) result = result.Substring(0, Math.Max(maxChars - 3, 0)) + "...";
            return result;
        }

        /// <summary>
        /// Returns the localisation key rather than translated text.
        /// </summary>
        public static string DisplayNameLang(this ICityObjectDescription desc)
        {
            var d = (Description) desc;
            return desc is BuildingDescription ? "Building." + d.Name : "Obstacle." + d.Name;
        }

        public static string DisplayName(this CampaignLevel level)
        {
            var result = global::Unity.Localization.LangUtils.Lang(string.Format("Siege.Name.{0}.{1}", level.Campaign.Name, level.Name));
            // An empty translation falls back to the level's own name.
            return result == System.String.Empty ? level.Name : result;
        }

        public static bool CheckChar(this char ch)
        {
	        return Share.PrefabLinks.GetFonts().HasCharacter(ch);
        }

        /// <summary>
        /// Has the shape of a Unity InputField validation callback, where a '\0' result drops the
        /// character. Characters below space are rejected and space is always accepted. Any other
        /// character is accepted only if the game's fonts contain it.
        /// </summary>
        public static char NameCharacterValidate(string text, int charIndex, char ch)
        {
            if (ch >= ' ') {
                if (CheckChar(ch) || ch == ' ') {
                    return ch;
                }
            }
            return '\0';
        }

        public static UnitLevel UnitLevelDescription(this Model.Types.Weapon w)
        {
            return Share.ConfigCity.Unit[w.DescriptionId].Level(w.Level);
        }

        public static UnitDescription UnitDescription(this Model.Types.Weapon w)
        {
            return Share.ConfigCity.Unit[w.DescriptionId];
        }

        /// <summary>
        /// Only unit weapons have weight; every other weapon type weighs 0.
        /// </summary>
        public static int Weight(this Model.Types.Weapon w)
        {
            return w.Type == Model.Types.WeaponType.Unit ? Share.ConfigCity.Unit[w.DescriptionId].Weight : 0;
        }

        public static UnitDescription UnitDescription(this Model.User.ProducedWeapon w)
        {
            return Share.ConfigCity.Unit[w.DescriptionId];
        }
    }
}
