/*
 * Reinterprets an int's bits as a float, so 0x3F800000 gives 1.0f.
 */
using System;

namespace Common.Nexus
{
    public static class IntFloatConverter
    {
        public static float ToSingle(int bits)
        {
            return BitConverter.Int32BitsToSingle(bits);
        }
    }
}
