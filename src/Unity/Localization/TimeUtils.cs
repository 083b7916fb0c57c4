/*
 * Formatting extensions for the UI: TimeSpans as timers or as localized unit strings, integers and
 * floats with space-separated thousands, and small numbers as Roman numerals. The unit strings
 * take their suffixes from Lang.Instance, using the keys Time.Days, Time.Hours, Time.Minutes and
 * Time.Seconds. NumberForNotDetailedUiString follows the same unit-selection steps as non-detailed
 * ToUiString but returns a number of seconds instead of text.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Unity.Localization
{
    public static class TimeUtils
    {
        /// <summary>
        /// Folds hours into minutes and ignores days. For example, 1 h 5 min 7 s gives "65:07".
        /// Zero or negative spans give "0:00".
        /// </summary>
        public static string ToUiStringMinSec(this TimeSpan ts)
        {
            return (ts <= TimeSpan.Zero) ? "0:00" : string.Format("{0}:{1,0:D2}", ts.Minutes + ts.Hours * 60, ts.Seconds);
        }
        
        private static NumberFormatInfo _nfi;
        
        /// <summary>
        /// Cloned once from the invariant culture with a space as group separator, then cached for
        /// every later call.
        /// </summary>
        public static NumberFormatInfo NumberFormatWithSpaces
        {
            get
            {
                if (_nfi == null)
                {
                    _nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    _nfi.NumberGroupSeparator = " ";
                }
                return _nfi;
            }
        }

        public static string ToStringWithSpaces(this int n)
        {
            return ToStringWithSpaces(n, false);
        }

        /// <summary>
        /// The sections are positive;negative;zero. 1234567 gives "1 234 567", or "+1 234 567" with
        /// the sign. 0 gives "0". In the unsigned format the negative section is empty, so
        /// negatives use the first section.
        /// </summary>
        public static string ToStringWithSpaces(this int n, bool withSign)
        {
            return withSign ? n.ToString("+#,#;-#,#;0", NumberFormatWithSpaces) : n.ToString("#,#;;0", NumberFormatWithSpaces);
        }

        /// <summary>
        /// Only 1 to 5 get numerals. Other values, including 0 and negatives, are returned in
        /// decimal.
        /// </summary>
        public static string ToRoman(this int num)
        {
            if (num <= 0 || num > 5)
            {
                return num.ToString();
            }
            switch (num)
            {
                case 1: return "I";
                case 2: return "II";
                case 3: return "III";
                case 4: return "IV";
                case 5: return "V";
                default:
                    return num.ToString();
            }
        }
        
        public static string ToStringWithSpaces(this long n)
        {
            return ToStringWithSpaces(n, false);
        }

        public static string ToStringWithSpaces(this long n, bool withSign)
        {
            return withSign ? n.ToString("+#,#;-#,#;0", NumberFormatWithSpaces) : n.ToString("#,#;;0", NumberFormatWithSpaces);
        }

        public static string ToStringWithSpaces(this float f)
        {
            return ToStringWithSpaces(f, false);
        }
        public static string ToStringWithSpaces(this float f, bool withSign)
        {
            // Always shows two decimals, for example 1234.5 gives "1 234.50", and zero gives
            // "0.00".
            return withSign ? f.ToString("+#,#.00;-#,#.00;0.00", NumberFormatWithSpaces) : f.ToString("#,#.00;;0.00", NumberFormatWithSpaces);
        }

        /// <summary>
        /// Keeps at most the two largest units. A zero unit after a shown one still uses up a slot.
        /// From 21 days up, only days count. Example: 2 d 3 h 15 min gives 172800 + 10800 = 183600.
        /// Example: 5 min 30 s gives 300 + 30 = 330. Unlike ToUiString, no 990 ms are added.
        /// </summary>
        public static int NumberForNotDetailedUiString(this TimeSpan ts)
        {
            int res = 0;
            var days = (int)ts.TotalDays;
            int c = 0;
            if (days > 0)
            {
                res += days * 3600 * 24;
                c++;
            }
            if (days < 21)
            {
                var hours = ts.Hours;
                if (hours > 0)
                {
                    res += hours * 3600;
                    c++;
                }
                else if (c > 0) c++;
                if (c < 2)
                {
                    var minutes = ts.Minutes;
                    if (minutes > 0 || c == 0)
                    {
                        res += minutes * 60;
                    }
                    c++;
                    if (c < 2)
                    {
                        var seconds = ts.Seconds;
                        if (seconds > 0 || res == 0)
                        {
                            res += seconds;
                        }
                    }
                }
            }
            return res;
        }

        public static string ToTimerString(this TimeSpan ts)
        {
            // Spans of an hour or more use the non-detailed unit string, and shorter spans use
            // "mm:ss".
            if (ts.TotalMinutes >= 60)
            {
                return ts.ToUiString(null, false, true);
            }
            return string.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// lang is an optional format key that receives the unit string as {0}. detailed shows
        /// every unit down to seconds, and showZeroSeconds allows "0" seconds to appear.
        /// </summary>
        public static string ToUiString(this TimeSpan ts, string lang = null, bool detailed = false, bool showZeroSeconds = true)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Adding 990 ms rounds fractional seconds up unless the fraction is under 10 ms. For
            // example, 4.02 s becomes 5.01 s and shows as 5 seconds.
            ts += new TimeSpan(0, 0, 0, 0, 990);

            var days = ts.Days;
            int c = 0;
            if (days > 0)
            {
                sb.Append(days).Append(Lang.Instance["Time.Days"]).Append(' ');
                c++;
            }
            // As in NumberForNotDetailedUiString, a non-detailed string shows at most two units,
            // and a skipped zero unit after a shown one uses up a slot. For example, 1 d 0 h 30
            // min shows only the days.
            if (days < 21 || detailed)
            {
                var hours = ts.Hours;
                if (hours > 0)
                {
                    sb.Append(hours).Append(Lang.Instance["Time.Hours"]).Append(' ');
                    c++;
                }
                else if (c > 0)
                {
                    c++;
                }
                if (c < 2 || detailed)
                {
                    var minutes = ts.Minutes;
                    if ((detailed && c > 0) || minutes > 0)
                    {
                        sb.Append(minutes).Append(Lang.Instance["Time.Minutes"]).Append(' ');
                        c++;
                    }
                    else if (c > 0)
                    {
                        c++;
                    }
                    if (c < 2 || detailed)
                    {
                        var seconds = ts.Seconds;
                        // The sb.Length == 0 test ensures that a span with no nonzero unit still
                        // prints seconds when zero seconds are hidden.
                        if (detailed || seconds > 0 || showZeroSeconds || sb.Length == 0)
                        {
                            // Pads seconds to two digits only when a larger unit precedes them.
                            if (seconds < 10 && c > 0)
                            {
                                sb.Append("0");
                            }
                            sb.Append(seconds).Append(Lang.Instance["Time.Seconds"]).Append(' ');
                        }
                    }
                }
            }
            // Each unit is appended with a trailing space, and this drops the space after the last
            // one.
            sb.Remove(sb.Length - 1, 1);
            if (string.IsNullOrEmpty(lang))
            {
                return sb.ToString();
            }
            return Lang.Instance.Format(lang, sb.ToString());
        }

        public static string ToUIString_Ago(this TimeSpan ts)
        {
            // Wraps the unit string in the "Time.Ago" template and hides zero seconds.
            return ts.ToUiString("Time.Ago", false, false);
        }
    }
}
