/*
 * Moves ObjectIds between binary form, written as varint fields, and text or loose values;
 * ParseObjectId takes a bare number or a hi:lo string.
 */
using System;
using System.Globalization;

namespace Common.Nexus
{
    public static class ObjectIdUtils
    {
        /// <summary>
        /// Wire form: varint Hi, then Lo as a 7-bit encoded long.
        /// </summary>
        public static void WriteObjectId(this ByteWriter writer, ObjectId id)
        {
            writer.Write7BitEncodedInt(id.Hi);
            writer.Write7BitEncodedLong(id.Lo);
        }

        public static ObjectId ReadObjectId(this ByteReader reader)
        {
            // Hi goes into a local first so it comes off the reader before Lo, matching the write
            // order.
            var hi = reader.Read7BitEncodedInt();
            return new ObjectId(hi, reader.Read7BitEncodedLong());
        }

        public static ObjectId ToObjectId(this string text)
        {
            return ParseObjectId(text);
        }

        public static object RenderObjectId(this ObjectId id)
        {
            return id.ToString();
        }

        /// <summary>
        /// Accepts what RenderObjectId makes, an ObjectId itself, or a plain number.
        /// </summary>
        public static ObjectId ParseObjectId(this object obj)
        {
            if (obj is ObjectId)
                return (ObjectId)obj;
            var s = obj as string;
            // Other values go through Convert.ToInt64, so a long from Json, or a double such as
            // 5.0, becomes an id built from 5.
            if (s == null)
                return new ObjectId(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
            var colon = s.IndexOf(':');
            if (colon < 0)
                return new ObjectId(long.Parse(s, CultureInfo.InvariantCulture));
            // "3:42" splits at the first colon into 3 and 42 for the two-part constructor; number
            // text that does not parse throws from Parse.
            return new ObjectId(int.Parse(s.Substring(0, colon), CultureInfo.InvariantCulture),
                long.Parse(s.Substring(colon + 1), CultureInfo.InvariantCulture));
        }
    }
}
