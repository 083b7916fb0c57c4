using System;

namespace Common.Nexus
{
    public static class ByteViewUtils
    {
        public static ByteView SubView(this IByteView view, int skip)
        {
            // No range check. skip must be between 0 and Count, or the view runs past its source.
            return new ByteView(view.Data, view.Offset + skip, view.Count - skip);
        }

        public static void WriteByteView(this ByteWriter writer, ByteView view)
        {
            writer.WriteBytesWithLen(view.Data, view.Offset, view.Count);
        }

        public static ByteView ReadByteView(this ByteReader reader)
        {
            // A negative length yields null data, which is read back as an empty view over null.
            byte[] data = reader.ReadBytesWithLen();
            if (data == null)
                return new ByteView(null, 0, 0);
            return new ByteView(data);
        }
    }
}
