/*
 * Picks a CultureInfo for the device's system language once, in the static constructor. It takes
 * the first installed specific culture whose English name contains the SystemLanguage enum name,
 * so "German" matches a name such as "German (Germany)". When nothing matches, it falls back to
 * the current culture.
 */
using System.Globalization;
using UnityEngine;

namespace Unity.Utils
{
    public static class CultureUtils
    {
        public static CultureInfo CultureInfo;

        static CultureUtils()
        {
            CultureInfo = GetCultureDefualt(Application.systemLanguage);
        }
        
        private static CultureInfo GetCultureDefualt(SystemLanguage language)
        {
            var s = System.Enum.GetName(typeof(SystemLanguage), language);

            if (s != null)
            {
                foreach (var info in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    if (info.EnglishName.Contains(s))
                        return info;
                }
            }
            return CultureInfo.CurrentCulture;
        }
    }
}
