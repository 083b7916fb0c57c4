using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Common.Nexus
{
    public static class StringUtils
    {
        private static readonly Regex Tags = new Regex("<[^<>]*>");
        private static readonly Regex LineBreaks = new Regex("[\r\n]");

        /// <summary>
        /// Strips rich-text tags such as &lt;color=red&gt;, so typed text cannot style itself; line
        /// breaks go too unless kept.
        /// </summary>
        public static string RemoveTextMeshProTags(this string text, bool keepLineBreaks = true)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            text = Tags.Replace(text, string.Empty);
            return keepLineBreaks ? text : LineBreaks.Replace(text, string.Empty);
        }

        public static string ToDebugString(this DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
