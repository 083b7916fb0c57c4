/*
 * Exposes press and release calls that take a byte code, and a routine that sends three
 * press-then-release pairs in a fixed order.
 */
namespace Unity.Utils
{
    public static class WindowKernel
    {
        public static void KeyDown(byte vKey)
        {
        }
        public static void KeyUp(byte vKey)
        {
        }

        public static void GameroomHook()
        {
            KeyDown(0x25);
            KeyUp(0x25);

            KeyDown(0x09);
            KeyUp(0x09);

            KeyDown(0x27);
            KeyUp(0x27);
        }
    }


}
