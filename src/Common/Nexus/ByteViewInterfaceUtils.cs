using System;

namespace Common.Nexus
{
    public static class ByteViewInterfaceUtils
    {
        /// <summary>
        /// A pooled reader over the view; dispose it to give it back.
        /// </summary>
        public static ByteReader Reader(this IByteView view)
        {
            return ThisThread.Reader(view);
        }

        public static byte[] MakeData(this IByteView view)
        {
            return MakeData(view.Data, view.Offset, view.Count);
        }

        /// <summary>
        /// Copies from Offset + skip to the end of the view; a negative skip reaches back before
        /// the view.
        /// </summary>
        public static byte[] MakeData(this IByteView view, int skip)
        {
            return MakeData(view.Data, view.Offset + skip, view.Count - skip);
        }

        public static byte[] MakeData(this IByteView view, int skip, int count)
        {
            return MakeData(view.Data, view.Offset + skip, count);
        }

        public static byte[] MakeData(byte[] data, int offset, int count)
        {
            var res = new byte[count];
            Buffer.BlockCopy(data, offset, res, 0, count);
            return res;
        }
    }
}
