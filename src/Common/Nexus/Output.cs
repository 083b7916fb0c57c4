/*
 * Builds log text: sequences in brackets with comma-space separators, DateTime values in a fixed
 * millisecond format, and byte arrays as lowercase hex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Common.Nexus
{
    /// <summary>
    /// Text forms for logs: sequences as [a, b], times as ISO-like UTC text, bytes as hex.
    /// </summary>
    public static class Output
    {
        public static string Enumerable<T>(this IEnumerable<T> items)
        {
            return AppendEnumerable(new StringBuilder(), items).ToString();
        }

        public static string Enumerable(this IEnumerable items)
        {
            return AppendEnumerable(new StringBuilder(), items).ToString();
        }

        public static StringBuilder AppendEnumerable<T>(this StringBuilder builder, IEnumerable<T> items)
        {
            // Casting to the non-generic overload keeps a single implementation for both forms.
            return AppendEnumerable(builder, (IEnumerable)items);
        }

        public static StringBuilder AppendEnumerable(this StringBuilder builder, IEnumerable items)
        {
            // A null sequence prints as null instead of throwing.
            if (items == null)
                return builder.Append("null");
            builder.Append('[');
            var first = true;
            foreach (var item in items)
            {
                if (!first)
                    builder.Append(", ");
                first = false;
                // Dates get the fixed format below instead of the culture's ToString; a null item
                // appends nothing, so the sequence a, null prints as [a, ].
                if (item is DateTime)
                    AppendDateTime(builder, (DateTime)item);
                else
                    builder.Append(item);
            }
            return builder.Append(']');
        }

        public static StringBuilder AppendDateTime(this StringBuilder builder, DateTime time)
        {
            // The time prints as given, with no conversion of its Kind.
            return builder.Append(time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
        }

        public static string Bytes(byte[] data)
        {
            return data == null ? "null" : Bytes(data, 0, data.Length);
        }

        public static string Bytes(byte[] data, int offset, int count)
        {
            if (data == null)
                return "null";
            // Two hex digits per byte make the capacity exactly count * 2; the bytes 0x0A and 0xFF
            // give 0aff.
            var builder = new StringBuilder(count * 2);
            for (var i = offset; i < offset + count; ++i)
                builder.Append(data[i].ToString("x2"));
            return builder.ToString();
        }
    }
}
