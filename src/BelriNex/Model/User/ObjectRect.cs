/*
 * Holds Y1 and Y2 bounds with a 64-bit mask.
 */
namespace BelriNex.Model.User {
    public struct ObjectRect {
        public int Y1, Y2;
        public ulong Mask;
    }
}
