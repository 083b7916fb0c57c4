/*
 * Fixed-point helpers that store values as ints scaled by 256 (8 fractional bits), so 1.5 is held
 * as 384; conversions back to int or float divide that scale out again.
 */
namespace BelriNex.Model {
    public struct IntFloat {
        public const int Shift = 8;
        public const int Mul = 1 << Shift;
        public const int HalfMul = Mul / 2;
        public const float InvMul = 1.0f / Mul;

        public static int FromFloat(float v) {
            return (int) (v * Mul);
        }

        public static int FromInt(int v) {
            return v * Mul;
        }

        public static int FromRel(int m, int d) {
            return m * Mul / d;
        }

        public static float ToFloat(int value) {
            return value * InvMul;
        }

        public static int ToInt(int value) {
            return value / Mul;
        }

        /// <summary>
        /// Rounds half up to a multiple of 256: 384 leaves remainder 128, which is not below
        /// HalfMul, so the result is 512.
        /// </summary>
        public static int Round(int value) {
            var rem = value % Mul;
            return rem < HalfMul ? value - rem : value - rem + Mul;
        }

        public static int Ceil(int value) {
            return (value + Mul - 1) / Mul * Mul;
        }

        public static int CeilDiv(int n, int d) {
            return (n + d - 1) / d;
        }
    }
}
