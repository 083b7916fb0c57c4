/*
 * Clamp, near-zero test, min and max helpers, plus TimeSpan scaling; some of them are extension
 * methods.
 */
using System;

namespace Common.Nexus
{
    public static class MathUtils
    {
        public static int Clamp(this int value, int min, int max)
        {
            // When min is above max, min wins: Clamp(5, 10, 0) gives 10.
            return value < min ? min : (value > max ? max : value);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Clamp(float value)
        {
            return Clamp01(value);
        }

        public static bool IsZero(this float value)
        {
            // Any value within one millionth of zero counts, so 5e-7f is zero.
            return Math.Abs(value) < 1e-6f;
        }

        public static TimeSpan Max(this TimeSpan a, TimeSpan b)
        {
            return a > b ? a : b;
        }

        public static TimeSpan Min(TimeSpan a, TimeSpan b)
        {
            return a < b ? a : b;
        }

        public static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        public static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        public static TimeSpan Mul(this TimeSpan span, int factor)
        {
            // Scales the tick count, so 1.5 seconds times 3 gives 4.5 seconds.
            return TimeSpan.FromTicks(span.Ticks * factor);
        }

        public static TimeSpan Div(this TimeSpan span, int divisor)
        {
            // Integer tick division truncates, and a divisor of 0 throws DivideByZeroException.
            return TimeSpan.FromTicks(span.Ticks / divisor);
        }
    }
}
