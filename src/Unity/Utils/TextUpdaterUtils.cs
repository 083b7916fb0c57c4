/*
 * Builds a formatter for key/value pairs that puts the key into {0} and the value into {1}.
 */
using System;
using System.Collections.Generic;

namespace Unity.Utils
{
    public class TextUpdaterUtils
    {
        public static Func<KeyValuePair<TKey, TValue>, string> KeyPairFormatter<TKey, TValue>(string format)
        {
            return p => string.Format(format, p.Key, p.Value);
        }
    }
}
